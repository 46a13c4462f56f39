/*
 * Keeps one persistent instance that, when night muting is on, polls the clock every two seconds
 * and mutes or unmutes the master volume through AudioController. It can also set UIController's
 * blankIdle flag at the same time. SetMuteTimes supplies the time window, IsScreenBlank answers
 * from the same window on demand, and the two holiday checks read the current date. Start unmutes
 * the audio five seconds after load and begins polling after ten seconds. The private muted flag
 * makes each audio call happen only when the state changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    public class DayTimeController : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to run Start; other classes reach the controller through it.
        /// </summary>
        public static DayTimeController instance;

        public bool muteForNight = false;
        public bool blankScreenDuringMute = false;
        public TimeSpan muteStartTime;
        public TimeSpan muteEndTime;
        /// <summary>
        /// Records whether CheckTime last muted the audio, so repeated polls within the same period
        /// do not call MuteMasterVolume or UnMuteMasterVolume again.
        /// </summary>
        private bool muted = false;

        // Start is called before the first frame update
        void Start()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(this.gameObject);
            }
            else if (instance != this)
            {
                // A later duplicate removes only this component, not its GameObject, and returns
                // before scheduling any audio work.
                Destroy(this);
                return;
            }

            StartCoroutine(UnMuteFirstLoad());
            // The method is found by its name in a string, so renaming CheckTime stops the polling
            // without an error; the first call comes after 10 seconds, then every 2 seconds.
            InvokeRepeating("CheckTime", 10, 2);
        }

        public bool IsScreenBlank()
        {
            if (muteForNight && blankScreenDuringMute)
            {
                // This test suits a window that wraps past midnight: with 22:00 to 07:00, the
                // times 23:00 and 06:00 return true and 12:00 returns false.
                if (System.DateTime.Now.TimeOfDay <= muteEndTime || System.DateTime.Now.TimeOfDay >= muteStartTime)
                {
                    return true;
                }
            }
            return false;
        }

        public bool ChristmasTime()
        {
            DateTime nowDate = DateTime.Now;
            // True from 16 to 26 December inclusive.
            if (nowDate.Month == 12 && nowDate.Day > 15 && nowDate.Day < 27)
            {
                return true;
            }
            return false;
        }

        public bool NewYear()
        {
            DateTime nowDate = DateTime.Now;
            // Together with the January check this covers 29 to 31 December and 1 to 2 January.
            if (nowDate.Month == 12 && nowDate.Day > 28)
            {
                return true;
            }

            if (nowDate.Month == 1 && nowDate.Day < 3)
            {
                return true;
            }

            return false;
        }

        public void SetMuteTimes(bool muteForNight, int[] startTime, int[] endTime, bool blankScreenDuringMute = false)
        {
            this.muteForNight = muteForNight;
            this.blankScreenDuringMute = blankScreenDuringMute;
            // Each array holds hours, minutes and seconds; a missing or wrong-length array on
            // either side sets both ends to the 22:00 to 07:00 default.
            if (startTime == null || endTime == null || startTime.Length != 3 || endTime.Length != 3)
            {
                muteStartTime = new System.TimeSpan(22, 0, 0);
                muteEndTime = new System.TimeSpan(7, 0, 0);
            }
            else
            {
                muteStartTime = new System.TimeSpan(startTime[0], startTime[1], startTime[2]);
                muteEndTime = new System.TimeSpan(endTime[0], endTime[1], endTime[2]);
            }
        }

        IEnumerator UnMuteFirstLoad()
        {
            yield return new WaitForSeconds(5f);
            // Assumes AudioController.instance already exists five seconds after Start.
            AudioController.instance.UnMuteMasterVolume();
            muted = false;
        }

        private void CheckTime()
        {
            if (!muteForNight)
            {
                return;
            }
            // Polls do nothing until both other controllers exist, so early ticks are skipped
            // rather than failing.
            if (AudioController.instance == null)
            {
                return;
            }
            if (UIController.instance == null)
            {
                return;
            }

            // A start later than the end means the window crosses midnight: the span strictly
            // between end and start is daytime, and everything else is night. With 22:00 and
            // 07:00, a poll at 12:00 unmutes and one at 23:30 or 03:00 mutes.
            if (muteStartTime > muteEndTime)
            {
                if (System.DateTime.Now.TimeOfDay > muteEndTime && System.DateTime.Now.TimeOfDay < muteStartTime)
                {
                    if (muted)
                    {
                        AudioController.instance.UnMuteMasterVolume();
                        Logger.instance?.Log(LogLevel.Info, "Unmuting volume");
                        muted = false;
                        if (blankScreenDuringMute)
                        {
                            UIController.instance.blankIdle = false;
                        }
                    }
                }
                else if (!muted)
                {
                    AudioController.instance.MuteMasterVolume();
                    Logger.instance?.Log(LogLevel.Info, "Muting volume");
                    muted = true;
                    if (blankScreenDuringMute)
                    {
                        UIController.instance.blankIdle = true;
                    }
                }
            }
            else 
            {
                // When start is not after end, audio unmutes only past both times and mutes only
                // strictly between start and end; any other time leaves the current state as it
                // is.
                if (System.DateTime.Now.TimeOfDay > muteEndTime && System.DateTime.Now.TimeOfDay > muteStartTime)
                {
                    if (muted)
                    {
                        AudioController.instance.UnMuteMasterVolume();
                        Logger.instance?.Log(LogLevel.Info, "Unmuting volume");
                        muted = false;
                        if (blankScreenDuringMute)
                        {
                            UIController.instance.blankIdle = false;
                        }
                    }
                }
                else if (System.DateTime.Now.TimeOfDay < muteEndTime && System.DateTime.Now.TimeOfDay > muteStartTime)
                {
                    if (!muted)
                    {
                        AudioController.instance.MuteMasterVolume();
                        Logger.instance?.Log(LogLevel.Info, "Muting volume");
                        muted = true;
                        if (blankScreenDuringMute)
                        {
                            UIController.instance.blankIdle = true;
                        }
                    }
                }
            }
            

        }
    }
}
