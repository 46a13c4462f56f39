/*
 * Looks up the rower script on the scene object named "Row Game" when it starts.
 */
using UnityEngine;

public class RowingPaddle : MonoBehaviour {
    private Mibelia.RowerScript rower;

    private void Start() {
        rower = GameObject.Find("Row Game").GetComponent<Mibelia.RowerScript>();
    }

    public void LeftRow() {
    }

    public void RightRow() {
    }
}
