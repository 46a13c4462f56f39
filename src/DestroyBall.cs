/*
 * Removes this ball three seconds after it starts, or sooner while Space is held, in which case a
 * stars object is spawned where the ball was.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
public class DestroyBall : MonoBehaviour
{
    [SerializeField] private GameObject stars;
    private int score;
    public TextMeshProUGUI scoreUI;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(destroyball());
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKey(KeyCode.Space)){
            print("test");
            destroyBall1();
        }
    }
    public void destroyBall1 (){
        Destroy(this.gameObject);
        // Instantiate still runs after Destroy because Destroy only takes effect at the end of the
        // frame.
        Instantiate(stars, transform.position, transform.rotation);
        score = score + 1;
    }
    IEnumerator destroyball(){
        yield return new WaitForSeconds(3.0f);
        Destroy(this.gameObject);
    }
}
