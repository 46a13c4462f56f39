using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Spawns one random question prefab at each child point, with no repeats until every prefab
    /// has been used.
    /// </summary>
    public class QuestionObjectManager : MonoBehaviour
    {
        public Transform[] questionPoints;
        public GameObject[] questionObjectPrefabs; //make sure each prefab has unique collider radius!

        // Start is called before the first frame update
        void Start()
        {
            // The result includes this transform itself at index 0, plus every nested descendant.
            questionPoints = GetComponentsInChildren<Transform>(); //first item is the parent transform!
            CreateQuestionObjects();
        }

        // Update is called once per frame
        void Update()
        {

        }

        void CreateQuestionObjects()
        {
            if (questionObjectPrefabs == null || questionObjectPrefabs.Length == 0)
            {
                Debug.LogError("No QuestionObject prefabs set");
                return;
            }

            int questionCount = questionObjectPrefabs.Length;
            List<int> usedObjects = new List<int>();
            int newObject = 0;
            for (int i = 1; i < questionPoints.Length; i++) //note: starts with one, first transform is parent!
            {
                // Rerolls until it finds an unused index. Once all are used, the loop is skipped
                // and duplicates are allowed.
                newObject = UnityEngine.Random.Range(0, questionCount);
                while (usedObjects.Count < questionObjectPrefabs.Length)
                {
                    if (usedObjects.IndexOf(newObject) < 0)
                    {
                        break;
                    }

                    newObject = UnityEngine.Random.Range(0, questionCount);
                }

                usedObjects.Add(newObject); //if all characters used, it will keep get used
                GameObject q = Instantiate(questionObjectPrefabs[newObject]);
                q.transform.position = questionPoints[i].position;
                q.transform.rotation = questionPoints[i].rotation;
                // Setting the parent after the world pose keeps the world position and rotation.
                q.transform.parent = transform;
            }


            //check for unused prefabs
            for (int i = 0; i < questionObjectPrefabs.Length; i++)
            {
                if (usedObjects.IndexOf(i) < 0)
                {
                    PlayerController p = FindObjectOfType<PlayerController>();
                    return;
                }
            }
        }
    }
}
