/*
 * Drives a robot's body through Animator triggers and its face by stepping a material's main
 * texture through faceTextures. Each public action fires one trigger and sets talkingFace, which
 * only Talk turns on. While it is on, Update keeps moving targetFrame between frames 1 and 3.
 * Update moves currentFrame one step toward targetFrame every swaptime seconds. FaceToFrame,
 * FaceFrameChange and FaceFrameTalkOther therefore only set a target that the texture reaches over
 * later frames. FaceToFrameInstant jumps at once.
 */
using UnityEngine;

namespace Mibelia
{
    public class RobotController : MonoBehaviour
    {
        public Texture[] faceTextures;
        public Material faceMaterial;
        public Renderer faceRenderer;
        public Transform cameraPoint;
        public Camera facecamera;
        public Animator robotAnimator;
        float swaptime = 0.3f;
        bool talkingFace = false;
        /// <summary>
        /// Hashed once, so SetTrigger does not hash the string on each call; each name must match a
        /// trigger parameter in the Animator controller.
        /// </summary>
        readonly int animationSleep = Animator.StringToHash("Sleep");
        readonly int animationIdle = Animator.StringToHash("Idle");
        readonly int animationTalk = Animator.StringToHash("Talk");
        readonly int animationWave = Animator.StringToHash("Wave");
        readonly int animationCheer = Animator.StringToHash("Cheer");
        readonly int animationJump = Animator.StringToHash("Jump");
        readonly int animationPointRight = Animator.StringToHash("PointRight");
        readonly int animationPointRightLoop = Animator.StringToHash("PointRightLoop");
        readonly int animationRaiseArm = Animator.StringToHash("RaiseArm");

        float dt = 0f;
        int currentFrame = 0;
        int targetFrame = 0;

        private void Awake()
        {
            if (!robotAnimator){
                robotAnimator = GetComponent<Animator>();
            }
            GetFaceMaterial();
        }

        // Update is called once per frame
        void Update()
        {

            if (talkingFace){
                //just cycle between idle and talk
                if (targetFrame == 1){
                    // The target flips only after the face reaches it, so the cycle 1, 2, 3, 2, 1
                    // takes four steps, a little over 1.2 s at 0.3 s each.
                    if (currentFrame == targetFrame){
                        targetFrame = 3;
                    }
                }else if (targetFrame == 3){
                    if (currentFrame == targetFrame){
                        targetFrame = 1;
                    }
                }else{
                    // Any other target is replaced by 1 when talking starts; the face then walks
                    // there one frame per step.
                    targetFrame = 1;
                }
            }

            if (currentFrame != targetFrame){
               dt += Time.deltaTime;
                // dt grows only while the frames differ and resets after each step, so a target
                // three frames away takes just over 0.9 s.
                if (dt > swaptime){
                    if (targetFrame > currentFrame){
                        currentFrame++;
                        faceMaterial.mainTexture = faceTextures[currentFrame];
                    }else{
                        currentFrame--;
                        faceMaterial.mainTexture = faceTextures[currentFrame];
                    }

                    dt = 0f;
                } 
            }
        }

        void GetFaceMaterial(){
            if (faceRenderer){
                // Uses the second material slot. Renderer.materials returns instances, so texture
                // changes affect only this renderer.
                faceMaterial = faceRenderer.materials[1]; //should be eyes
            }
        }
        public void EnableCamera(bool enabled){
            if (facecamera == null){
                // Searches inactive children too, because disabling below deactivates the camera's
                // GameObject.
                facecamera = cameraPoint.GetComponentInChildren<Camera>(true);
            }
            if (!facecamera){
                return;
            }
            
            facecamera.gameObject.SetActive(enabled);
            facecamera.enabled = enabled;
        }

        public void FallAsleep(){
            robotAnimator?.SetTrigger(animationSleep);
            talkingFace = false;
        } 

        public void Idle(){
            robotAnimator?.SetTrigger(animationIdle);
            talkingFace = false;
        }

        public void Wave(){
            robotAnimator?.SetTrigger(animationWave);
            talkingFace = false;
        }

        public void PointToRight(){
            robotAnimator?.SetTrigger(animationPointRight);
            talkingFace = false;
        }

        public void PointToRightLoop(){
            robotAnimator?.SetTrigger(animationPointRightLoop);
            talkingFace = false;
        }

        public void Jump(){
            robotAnimator?.SetTrigger(animationJump);
            talkingFace = false;
        }

        public void Cheer(){
            robotAnimator?.SetTrigger(animationCheer);
            talkingFace = false;
        }

        public void Talk(){
            robotAnimator?.SetTrigger(animationTalk);
            talkingFace = true;
        }

        public void RaiseArm(){
            robotAnimator?.SetTrigger(animationRaiseArm);
            talkingFace = false;
        }

        public void StopTalkingFace(){
            talkingFace = false;
        }

        public void FaceToFrameInstant(int frame){
            if (faceMaterial == null){
                GetFaceMaterial();
            }

            // Out-of-range frames are ignored, leaving both the current and target frames
            // unchanged.
            if (frame >= faceTextures.Length || frame < 0){
                return;
            }

            targetFrame = frame;
            currentFrame = frame;
            faceMaterial.mainTexture = faceTextures[currentFrame];
        }

        public void FaceToFrame(int frame){
            if (frame >= faceTextures.Length || frame < 0){
                return;
            }
            targetFrame = frame;
        }

        public void FaceFrameChange(int change){
            int newFrame = currentFrame + change;
            // Clamps rather than ignoring, and works from currentFrame, not targetFrame: with 4
            // textures, frame 2 and change +5 give a target of 3.
            if (newFrame < 0){
                targetFrame = 0;
            }else if (newFrame >= faceTextures.Length){
                targetFrame = faceTextures.Length-1;
            }else{
                targetFrame = newFrame;
            }
        }

        public void FaceFrameTalkOther(){
            // Moves between frames 0 and 2. Update steps one frame at a time, so the face passes
            // through frame 1 on the way.
            if (targetFrame == 0){
                targetFrame = 2;
            }else{
                targetFrame = 0;
            }
        }
    }
}
