/*
 * Plain data naming a pose file and whether it is a Posture or Eighties pose.
 */
namespace BunnyIntermediateRuntime.AR
{
    public class ARPose
    {
       public string File { get; set;}
       public PoseType poseType { get; set; }
        public enum PoseType
       {
           Posture = 0,
           Eighties,
       }
    }
}
