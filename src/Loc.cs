/*
 * Turns a localization token into display text with the game's
 * Localization.instance.Localize(string), found by reflection on the first call. When that type,
 * property or method is missing, the instance is null or the call throws, it returns the token
 * with leading $ removed.
 */
using System;
using System.Reflection;
using HarmonyLib;

namespace TelmeRa.MasterOfDisguise
{
    // Localizes a key via the game when available, otherwise strips the leading $.
    internal static class Loc
    {
        private static bool s_resolved;
        private static PropertyInfo s_instance;
        private static MethodInfo s_localize;

        public static string T(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return token;
            }
            if (!s_resolved)
            {
                // Set before the lookup, so a failed lookup is not retried on later calls.
                s_resolved = true;
                Type t = AccessTools.TypeByName("Localization");
                s_instance = t != null ? AccessTools.Property(t, "instance") : null;
                s_localize = t != null ? AccessTools.Method(t, "Localize", new Type[] { typeof(string) }) : null;
            }
            try
            {
                object inst = s_instance?.GetValue(null, null);
                if (inst != null && s_localize != null)
                {
                    return (string)s_localize.Invoke(inst, new object[] { token });
                }
            }
            catch
            {
            }
            return token.TrimStart('$');
        }
    }
}
