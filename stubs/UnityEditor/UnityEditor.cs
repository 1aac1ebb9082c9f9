// Stand-in for the few UnityEditor names that BuildSettings uses under UNITY_EDITOR: the editor's build target and
// its scripting define symbols, kept in memory.
using System.Collections.Generic;

namespace UnityEditor
{
    public enum BuildTarget { iOS = 9, Android = 13, StandaloneLinux64 = 24 }
    public enum BuildTargetGroup { Unknown = 0, Standalone = 1, iOS = 4, Android = 7 }

    public static class EditorUserBuildSettings
    {
        public static BuildTarget activeBuildTarget = BuildTarget.StandaloneLinux64;
    }

    public static class PlayerSettings
    {
        static readonly Dictionary<BuildTargetGroup, string> defines = new Dictionary<BuildTargetGroup, string>();
        public static void GetScriptingDefineSymbolsForGroup(BuildTargetGroup targetGroup, out string symbols) { if (!defines.TryGetValue(targetGroup, out symbols)) symbols = ""; }
        public static void SetScriptingDefineSymbolsForGroup(BuildTargetGroup targetGroup, string defines) { PlayerSettings.defines[targetGroup] = defines; }
    }
}
