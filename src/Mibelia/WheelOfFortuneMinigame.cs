/*
 * Spins a wheel about its z axis at a speed that drops by 20 degrees per second each second. At
 * zero, WheelStopped logs the angle and the sector the wheel landed in.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class WheelOfFortuneMinigame : MonoBehaviour
    {
        public Transform wheel;

        float currentSpeed;
        float spinSpeed = 100;
        int sectorAngle = 15;
        int sectors = 1;

        void Start()
        {
            // 360 / 15 gives 24 sectors.
            sectors = 360 / sectorAngle;
        }

        void Update()
        {
            if (currentSpeed != 0)
            {
                wheel.Rotate(0, 0, -Time.deltaTime * currentSpeed);
                currentSpeed -= Time.deltaTime * 20;
                if (currentSpeed < 0)
                {
                    currentSpeed = 0;
                    WheelStopped();
                }
            }
        }

        void WheelStopped()
        {
            Debug.Log("Wheel stopped at value: " + wheel.transform.rotation.eulerAngles.z);

            float stoppedAt = wheel.transform.rotation.eulerAngles.z;
            // Half a sector offset centres sector 0 on angle 0: 355 becomes 362.5, wraps to 2.5
            // and gives sector 0, while 352 gives 359.5 and sector 23.
            stoppedAt += sectorAngle * 0.5f;
            if (stoppedAt > 360)
                stoppedAt -= 360;
            Debug.Log("Stopped in sector " + ((int) stoppedAt / sectorAngle));
        }
    }
}
