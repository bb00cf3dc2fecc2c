// Stand-in for the NatShare plug-in (the phone's share sheet, not rebuilt): logs what is shared.
using UnityEngine;

namespace NatShareU
{
    public static class NatShare
    {
        public static void ShareText(string text) => Debug.Log("Shared: " + text);
    }
}
