// The host's "Game" scene: what the scene file would hold, built in code.
using Brinonor.OilHunt2;
using UnityEngine;

public static partial class Host
{
    static void BuildGame()
    {
        MainCamera();
    }
}
