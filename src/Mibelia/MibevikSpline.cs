using Dreamteck.Splines;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using BrunoMikoski.AnimationSequencer;

namespace Mibelia
{
    [RequireComponent(typeof(SplineComputer))]
    public class MibevikSpline : MonoBehaviour
    {
        public SplineComputer splineComputer;
        [HideInInspector] public TrackSegment trackSegment;
        [HideInInspector] public bool showInspector = false;
        [HideInInspector] public bool showCustomization = false;
        [HideInInspector] public int currentMountain;
        [HideInInspector] public int currentGround;
        [HideInInspector] public int triple;
        [HideInInspector] public bool mountainCap = true;
        [HideInInspector] public bool trees = true;
        [HideInInspector] public bool rocks = true;
        [HideInInspector] public bool extraRocks = true;

        public bool original = true;
        public string originalName = "";

        [HideInInspector] public bool signsDir = true;
        [HideInInspector] public bool[] rocksFinetuneRight;
        [HideInInspector] public bool[] rocksFinetuneLeft;
        [HideInInspector] public bool[] signsFinetuneRight;
        [HideInInspector] public bool[] signsFinetuneLeft;

        GameObject[] mountainParents;
        GameObject[] groundParents;

        public SplineComputer GetComputer()
        {
            if (splineComputer == null)
            {
                splineComputer = GetComponent<SplineComputer>();
            }
            return splineComputer;
        }

        public void SelectGround(int ground)
        {
            FindGroundParents();

            if (ground > 0)
            {
                SelectGround(0);
            }

            switch (ground)
            {
                case 0:
                    foreach (GameObject mountain in groundParents)
                    {
                        if (mountain != null)
                        {
                            mountain.SetActive(false);
                        }
                    }
                    break;
                case 1:
                    if (groundParents[0] != null)
                    {
                        groundParents[0].SetActive(true);
                    }
                    break;
                case 2:
                    if (groundParents[1] != null)
                    {
                        groundParents[1].SetActive(true);
                    }
                    break;
                case 3:
                    if (groundParents[2] != null)
                    {
                        groundParents[2].SetActive(true);
                    }
                    break;
            }
            currentGround = ground;
        }

        public void SelectMountain(int mountain)
        {
            FindMountainParents();

            if (mountain > 0)
            {
                SelectMountain(0);
            }
            switch (mountain)
            {
                case 0:
                    foreach (GameObject mount in mountainParents)
                    {
                        if (mount != null)
                        {
                            mount.SetActive(false);
                        }
                    }
                    break;
                case 1:
                    foreach (GameObject mount in mountainParents)
                    {
                        if (mount != null)
                        {
                            mount.SetActive(true);
                        }
                    }
                    break;
                case 2:
                    if (mountainParents[1] != null)
                    {
                        mountainParents[1].SetActive(true);
                    }
                    if (mountainParents[2] != null)
                    {
                        mountainParents[2].SetActive(true);
                    }
                    break;
            }
            currentMountain = mountain;
        }

        public void ToggleRocks(bool enabled, bool extra)
        {
            if (extra)
            {
                if (extraRocks != enabled)
                {
                    transform.Find("River/Contents_River/Rocks_more").gameObject.SetActive(enabled);
                    extraRocks = enabled;
                }
            }
            else
            {
                if (rocks != enabled)
                {
                    transform.Find("River/Contents_River/Rocks").gameObject.SetActive(enabled);
                    rocks = enabled;
                }
            }
        }

        public void RockFinetuneCheck(bool[] finetunesRight, bool[] finetunesLeft)
        {
            if (finetunesRight == null || finetunesRight.Length < rocksFinetuneRight.Length)
            {
                return;
            }
            if (finetunesLeft == null || finetunesLeft.Length < rocksFinetuneLeft.Length)
            {
                return;
            }

            for (int i = 0; i < finetunesRight.Length; i++)
            {
                if (rocksFinetuneRight[i] != finetunesRight[i])
                {
                    transform.Find("River/Contents_River/Rocks/Right").GetChild(i).gameObject.SetActive(finetunesRight[i]);
                    transform.Find("River/Contents_River/Rocks_more/Right").GetChild(i).gameObject.SetActive(finetunesRight[i]);
                    rocksFinetuneRight[i] = finetunesRight[i];
                }
            }

            for (int i = 0; i < finetunesLeft.Length; i++)
            {
                if (rocksFinetuneLeft[i] != finetunesLeft[i])
                {
                    transform.Find("River/Contents_River/Rocks/Left").GetChild(i).gameObject.SetActive(finetunesLeft[i]);
                    transform.Find("River/Contents_River/Rocks_more/Left").GetChild(i).gameObject.SetActive(finetunesLeft[i]);
                    rocksFinetuneLeft[i] = finetunesLeft[i];
                }
            }
        }

        public void SignFinetuneCheck(bool[] finetunesRight, bool[] finetunesLeft)
        {
            if (finetunesRight == null || finetunesRight.Length < signsFinetuneRight.Length)
            {
                return;
            }
            if (finetunesLeft == null || finetunesLeft.Length < signsFinetuneLeft.Length)
            {
                return;
            }

            for (int i = 0; i < finetunesRight.Length; i++)
            {
                if (signsFinetuneRight[i] != finetunesRight[i])
                {
                    transform.Find("River/Contents_River/Signs_direction/Right").GetChild(i).gameObject.SetActive(finetunesRight[i]);
                    signsFinetuneRight[i] = finetunesRight[i];
                }
            }

            for (int i = 0; i < finetunesLeft.Length; i++)
            {
                if (signsFinetuneLeft[i] != finetunesLeft[i])
                {
                    transform.Find("River/Contents_River/Signs_direction/Left").GetChild(i).gameObject.SetActive(finetunesLeft[i]);
                    signsFinetuneLeft[i] = finetunesLeft[i];
                }
            }
        }

        public void ToggleSigns(bool enabled)
        {
            if (signsDir != enabled)
            {
                Debug.Log("Signs " + enabled);
                transform.Find("River/Contents_River/Signs_direction").gameObject.SetActive(enabled);
                signsDir = enabled;
            }
        }

        public void ToggleMountainCap(bool enabled)
        {
            if (mountainCap != enabled)
            {
                transform.Find("Shared/Contents_Landscape/Mountains_Cap").gameObject.SetActive(enabled);
                mountainCap = enabled;
            }

        }

        public void ToggleTrees(bool enabled)
        {
            if (trees != enabled)
            {
                transform.Find("Shared/Contents_Landscape/Trees").gameObject.SetActive(enabled);
                trees = enabled;
            }
        }

        public void ToggleTriple(int triple)
        {
            this.triple = triple;
            if (triple == 0)
            {
                transform.Find("Shared/Contents_Landscape/Triple").gameObject.SetActive(false);
                transform.Find("Shared/Contents_Landscape/Rocks_Cap_TrippleExit").gameObject.SetActive(true);
            }
            else
            {
                transform.Find("Shared/Contents_Landscape/Triple").gameObject.SetActive(true);
                transform.Find("Shared/Contents_Landscape/Rocks_Cap_TrippleExit").gameObject.SetActive(false);
            }
        }


        private void FindMountainParents()
        {
            mountainParents = new GameObject[3];
            mountainParents[0] = transform.Find("Shared/Contents_Landscape/Mountains/Mountains_SingleExit").gameObject;
            mountainParents[1] = transform.Find("Shared/Contents_Landscape/Mountains/mountains_left").gameObject;
            mountainParents[2] = transform.Find("Shared/Contents_Landscape/Mountains/mountains_right").gameObject;
        }

        private void FindGroundParents()
        {
            groundParents = new GameObject[3];
            groundParents[0] = transform.Find("Shared/Contents_Landscape/Ground_A").gameObject;
            groundParents[1] = transform.Find("Shared/Contents_Landscape/Ground_B").gameObject;
            groundParents[2] = transform.Find("Shared/Contents_Landscape/Ground_C_tripple_exit").gameObject;
        }
    }

#if UNITY_EDITOR
    [CustomEditor(typeof(MibevikSpline))]
    [CanEditMultipleObjects]
    public class QuickCombineToolEditor : Editor
    {

        public override void OnInspectorGUI()
        {
            serializedObject.Update();

            MibevikSpline spline = (MibevikSpline)target;
            spline.showInspector = DrawDefaultInspector();
            spline.showCustomization = EditorGUILayout.Foldout(spline.showCustomization, "Scene customizations");
            if (spline.showCustomization && spline.showInspector)
            {
                EditorGUILayout.LabelField("Mountains");
                string[] mont = new string[] { "Off", "2.5D", "2D" };
                spline.SelectMountain(EditorGUILayout.Popup(spline.currentMountain, mont));
                EditorGUILayout.LabelField("Ground");
                string[] ground = new string[] { "Off", "Track A", "Track B", "Tripple Exit" };
                spline.SelectGround(EditorGUILayout.Popup(spline.currentGround, ground));
                EditorGUILayout.LabelField("Features");
                string[] Triple = new string[] { "Off", "On" };
                spline.ToggleTriple(EditorGUILayout.Popup(spline.triple, Triple));
                spline.ToggleMountainCap(EditorGUILayout.Toggle("Bushes", spline.mountainCap));
                spline.ToggleTrees(EditorGUILayout.Toggle("Trees", spline.trees));
                spline.ToggleRocks(EditorGUILayout.Toggle("Rocks", spline.rocks), false);
                spline.ToggleRocks(EditorGUILayout.Toggle("MoreRocks", spline.extraRocks), true);
                spline.ToggleSigns(EditorGUILayout.Toggle("Signs", spline.signsDir));

                var obj = spline.transform.Find("River/Contents_River/Rocks/Right");
                if (obj != null)
                {
                    int i = 0;
                    bool[] right = new bool[obj.childCount];
                    spline.rocksFinetuneRight = new bool[obj.childCount];
                    foreach (Transform item in obj)
                    {
                        spline.rocksFinetuneRight[i] = item.gameObject.activeSelf;
                        right[i] = EditorGUILayout.Toggle(item.name, item.gameObject.activeSelf);
                        i++;
                    }
                    spline.RockFinetuneCheck(right, spline.rocksFinetuneLeft);
                }
                obj = spline.transform.Find("River/Contents_River/Rocks/Left");

                if (obj != null)
                {
                    int i = 0;
                    bool[] left = new bool[obj.childCount];
                    spline.rocksFinetuneLeft = new bool[obj.childCount];
                    foreach (Transform item in obj)
                    {
                        spline.rocksFinetuneLeft[i] = item.gameObject.activeSelf;
                        left[i] = EditorGUILayout.Toggle(item.name, item.gameObject.activeSelf);
                        i++;
                    }
                    spline.RockFinetuneCheck(spline.rocksFinetuneRight, left);
                }
                obj = spline.transform.Find("River/Contents_River/Signs_direction/Right");
                if (obj != null)
                {
                    int i = 0;
                    bool[] right = new bool[obj.childCount];
                    spline.signsFinetuneRight = new bool[obj.childCount];
                    foreach (Transform item in obj)
                    {
                        spline.signsFinetuneRight[i] = item.gameObject.activeSelf;
                        right[i] = EditorGUILayout.Toggle(item.name, item.gameObject.activeSelf);
                        i++;
                    }
                    spline.SignFinetuneCheck(right, spline.signsFinetuneLeft);
                }
                obj = spline.transform.Find("River/Contents_River/Signs_direction/Left");

                if (obj != null)
                {
                    int i = 0;
                    bool[] left = new bool[obj.childCount];
                    spline.signsFinetuneLeft = new bool[obj.childCount];
                    foreach (Transform item in obj)
                    {
                        spline.signsFinetuneLeft[i] = item.gameObject.activeSelf;
                        left[i] = EditorGUILayout.Toggle(item.name, item.gameObject.activeSelf);
                        i++;
                    }
                    spline.SignFinetuneCheck(spline.signsFinetuneRight, left);
                }
            }

            serializedObject.ApplyModifiedProperties();
        }
    }
#endif
}
