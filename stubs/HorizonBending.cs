// Stand-in for Battlehub Horizon Bending (namespace Battlehub.HorizonBending), a rendering effect
// that bends the world toward the horizon. There is no renderer here: HB keeps the curvature last
// applied, readable as HB.curvature.
namespace Battlehub.HorizonBending
{
    public static class HB
    {
        public static UnityEngine.Vector3 curvature { get; private set; }

        public static void ApplyCurvature(UnityEngine.Vector3 curvature)
        {
            HB.curvature = curvature;
        }
    }
}
