using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    [System.Serializable]
    public class PoseNetImage
    {
        public int width;
        public int height;
    }

    [System.Serializable]
    public class PoseNetPosition
    {
        public float x;
        public float y;

        public PoseNetPosition()
        {
            x = 0f;
            y = 0f;
        }

        public PoseNetPosition(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public PoseNetPosition(Vector2 position)
        {
            this.x = position.x;
            this.y = position.y;
        }

        public Vector2 ToVector()
        {
            return new Vector2(x, y);
        }
    }

    [System.Serializable]
    public class PoseNetKeypoint
    {
        public float score;
        public string part;
        public PoseNetPosition position;
    }


    [System.Serializable]
    public class PoseNetPose
    {
        /// <summary>
        /// The distance is the squared distance between roots plus the summed distances of each
        /// keypoint relative to its own root. It assumes both poses list keypoints in the same
        /// order and that b has at least as many keypoints as a.
        /// </summary>
        public static float operator -(PoseNetPose a, PoseNetPose b)
        {
            Vector2 aRoot = a.keypoints[0].position.ToVector();
            Vector2 bRoot = b.keypoints[0].position.ToVector();

            float distance = Vector2.SqrMagnitude(aRoot - bRoot);

            for(int i=0; i<a.keypoints.Length; i++)
            {
                Vector2 aPoint = a.keypoints[i].position.ToVector() - aRoot;
                Vector2 bPoint = b.keypoints[i].position.ToVector() - bRoot;
                distance += Vector2.Distance(aPoint, bPoint);
            }

            return distance;
        }

        public int index;
        public float score;
        public PoseNetKeypoint[] keypoints;
    }

    [System.Serializable]
    public class PoseNetPoseData
    {
        public PoseNetImage image = new PoseNetImage();
        public List<PoseNetPose> poses = new List<PoseNetPose>();
    }

    public class PoseNetMappedPose
    {
        public Dictionary<string, PoseNetKeypoint> keypoints;

        public PoseNetMappedPose()
        {
            keypoints = new Dictionary<string, PoseNetKeypoint>();
        }

        public PoseNetMappedPose(PoseNetPose pose, float w, float h)
        {
            keypoints = new Dictionary<string, PoseNetKeypoint>();

            // A null pose or keypoint array leaves an empty mapping rather than throwing.
            if (pose == null || pose.keypoints == null)
                return;

            foreach (var keypoint in pose.keypoints)
            {
                // Add throws if a pose repeats a part name.
                keypoints.Add(keypoint.part, new PoseNetKeypoint());
                keypoints[keypoint.part].score = keypoint.score;

                //Scale the coordinates in the x axis and center them
                float ratio = w/h;
                PoseNetPosition coords = new PoseNetPosition(keypoint.position.x, keypoint.position.y);
                coords.x /= w;
                coords.x *= ratio;
                coords.x -= (ratio * 0.5f - 0.5f);


                //Scale the coordinates in the y axis
                coords.y /= h;
                keypoints[keypoint.part].position = coords;
            }
        }
    }

    public class PoseNetUser
    {
        //Index of the pose extracted from the PoseNet output
        public int poseIndex;

        //Position of the  user.
        //x and y are normalized in the [-0.5;0.5] range. 0 being the center
        public PoseNetPosition position;

        //Pose of the user
        //Used for debug
        public PoseNetPose pose;
        public PoseNetMappedPose mappedPose;

        ////Avatar scale used for the render
        public float scale = 0.35f;

        //Age of the user
        public float age;

        //Height of the floor where the user is located
        //Scale = 1
        public float floorHeight;
        //Height of the feet
        //Scale = 1
        public float feetHeight;

        //Last time we received an update for this user
        public float lastUpdated;

        //Center of the pose
        //x and y are normalized in the [-0.5;0.5] range. 0 being the center
        public Vector2 center;
    }
}
