// Stand-in for CFX_Demo_Translate, the Cartoon FX demo component that moves an effect.
// CFX_AutoStopLoopedEffect only looks it up and disables it, so nothing of it is called.
using UnityEngine;

public class CFX_Demo_Translate : MonoBehaviour
{
}
