using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace TelmeRa.MasterOfDisguise
{
    // Where a trophy is worn. Head = the helmet joint; the rest sit on the named bone.
    enum AttachPoint { Head, Back, Hips, LeftArm, RightArm, LeftLeg, RightLeg }

    // What a disguise means gameplay-wise.
    public enum DisguiseScope
    {
        Allies,
        Faction,
        Creature,
    }

    // The trophy model shown on a character, built from the synced trophy name and fit
    // or from a locally supplied one.
    class TrophyVisual : MonoBehaviour
    {
        internal static readonly AccessTools.FieldRef<VisEquipment, Transform> HelmetJoint =
            AccessTools.FieldRefAccess<VisEquipment, Transform>("m_helmet");
        internal static readonly AccessTools.FieldRef<VisEquipment, GameObject> HelmetInstance =
            AccessTools.FieldRefAccess<VisEquipment, GameObject>("m_helmetItemInstance");
        internal static readonly AccessTools.FieldRef<VisEquipment, bool> IsPlayer =
            AccessTools.FieldRefAccess<VisEquipment, bool>("m_isPlayer");

        // The game's own helper for stripping an item instance down to its visuals.
        static readonly MethodInfo CleanupInstance =
            AccessTools.Method(typeof(VisEquipment), "CleanupInstance");

        // Rest rotation from the character root into a joint, keyed by the joint's path.
        static readonly Dictionary<string, Quaternion> s_restCharToJoint = new Dictionary<string, Quaternion>();

        public static TrophyVisual For(VisEquipment vis)
        {
            var tv = vis.GetComponent<TrophyVisual>();
            if (tv == null)
            {
                // A component added the first time stores the VisEquipment it belongs to. Later
                // calls return the existing one.
                tv = vis.gameObject.AddComponent<TrophyVisual>();
                tv._vis = vis;
            }
            return tv;
        }

        VisEquipment _vis;
        Transform _pivot;
        GameObject _model;
        string _trophy = "";
        string _fitRaw;
        Fit _parsedFit = Fit.Default;
        AttachPoint _bone;
        float _autoScale = 1f;
        float _groundRatio = 1f;
        float _jointScale = 1f;
        Quaternion _charToJoint = Quaternion.identity;
        GameObject _hiddenHelmet;

        // When set, this fit is used instead of the one stored in the ZDO.
        internal Fit? LiveFit;

        public void Sync(ZDO zdo)
        {
            // When ShowOnHead is off, the trophy is treated as empty, which clears the model and
            // shows any hidden helmet again.
            var trophy = Plugin.ShowOnHead.Value ? zdo.GetString(Disguise.ZTrophy, "") : "";

            Fit fit;
            // A LiveFit skips the stored string entirely, and _fitRaw is left as it is while the
            // LiveFit is in use.
            if (LiveFit.HasValue)
            {
                fit = LiveFit.Value;
            }
            else
            {
                var raw = zdo.GetString(Disguise.ZFit, "");
                // The fit string is parsed only when it differs from the last one seen. _fitRaw
                // starts as null, so even an empty string gets parsed on the first Sync.
                if (raw != _fitRaw) { _fitRaw = raw; _parsedFit = Fit.Parse(raw); }
                fit = _parsedFit;
            }

            Show(trophy, fit);
        }

        // Forgets the cached fit string so the next Sync parses it again.
        public void ForceRefit()
        {
            _fitRaw = null;
        }

        // Shows a trophy and fit supplied directly rather than read from a ZDO.
        public void SyncLocal(string trophy, Fit fit)
        {
            Show(Plugin.ShowOnHead.Value ? (trophy ?? "") : "", fit);
        }

        void Show(string trophy, Fit fit)
        {
            // A rebuild runs only when the trophy or the bone changes. A new offset, rotation or
            // scale on the same bone goes through Apply alone, which keeps the built model.
            if (trophy != _trophy || fit.Bone != _bone)
            {
                _trophy = trophy;
                _bone = fit.Bone;
                Rebuild();
            }
            ApplyHelmetHiding();
            if (_model != null) Apply(fit);
        }

        void Rebuild()
        {
            Clear();

            if (_trophy.Length == 0) return;

            var joint = FindJoint(_bone);
            var prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(_trophy) : null;
            // A missing joint or an unknown prefab leaves nothing built. Show then skips Apply
            // because _model is null.
            if (joint == null || prefab == null) return;

            _pivot = new GameObject("MoD_TrophyPivot").transform;
            _pivot.SetParent(joint, false);

            // The joint's rest orientation relative to the character, so offsets and rotations
            // are read in the character's frame.
            _charToJoint = RestCharToJoint(joint);

            // Offsets are divided by this so they don't grow with the joint's scale.
            _jointScale = Mathf.Max(joint.lossyScale.x, 0.0001f);

            var attach = prefab.transform.Find("attach");
            if (attach != null)
            {
                _model = UnityEngine.Object.Instantiate(attach.gameObject, _pivot, false);

                // Keep the attach point's size as it is in the prefab.
                _model.transform.localScale = attach.lossyScale;

                _groundRatio = GroundRatio(prefab, attach);
            }
            else
            {
                // No attach point: copy the prefab's visible meshes instead.
                _model = MeshCopy(prefab);
                if (_model == null)
                {
                    Plugin.Warn(_trophy + " has nothing to draw; it can still disguise you.");
                    UnityEngine.Object.Destroy(_pivot.gameObject);
                    _pivot = null;
                    return;
                }
                _model.transform.SetParent(_pivot, false);
                _groundRatio = 1f;
            }

            _model.name = "MoD_Trophy";
            _model.transform.localPosition = Vector3.zero;
            _model.transform.localRotation = Quaternion.identity;
            // The whole model hierarchy is placed on the joint's layer so it renders and is culled
            // the same way as the character.
            _model.layer = joint.gameObject.layer;
            foreach (var t in _model.GetComponentsInChildren<Transform>(true))
                t.gameObject.layer = joint.gameObject.layer;

            // Handles both a static and an instance form of the game's method. Any failure is
            // logged and does not stop the trophy from being shown.
            try { CleanupInstance?.Invoke(CleanupInstance.IsStatic ? null : _vis, new object[] { _model }); }
            catch (Exception ex) { Plugin.Warn("Trophy cleanup failed: " + ex.Message); }

            AutoFit();
            // The fit cache is cleared after a rebuild so the next Sync parses the ZDO fit string
            // again instead of reusing the result from before the rebuild.
            _fitRaw = null;
        }

        // Size and centre the trophy from its own geometry, with the pivot reset first.
        void AutoFit()
        {
            // The pivot is reset before measuring so the bounds come from the model alone, without
            // any fit offset or scale from earlier.
            _pivot.localPosition = Vector3.zero;
            _pivot.localRotation = BaseRotation(Vector3.zero);
            _pivot.localScale = Vector3.one;

            if (!WorldMeshBounds(_model.transform, out Bounds b)) { _autoScale = 1f; return; }

            float pivotScale = Mathf.Max(_pivot.lossyScale.x, 0.0001f);

            float rawWorld = Mathf.Max(b.size.x, Mathf.Max(b.size.y, b.size.z)) / pivotScale;

            float ground = rawWorld * _groundRatio;

            // Shrink to the configured maximum size, if there is one.
            float overall = Plugin.MaxTrophySize.Value > 0 && ground > Plugin.MaxTrophySize.Value / 100f
                ? (Plugin.MaxTrophySize.Value / 100f) / ground : 1f;

            // The size is worked out in pivot-local units. For example, with pivotScale 2, a
            // ground ratio of 0.5, overall 1 and TrophySize 100, the scale is 0.5 × 0.5 × 1 × 1 =
            // 0.25.
            _autoScale = (1f / pivotScale) * _groundRatio * overall * (Plugin.TrophySize.Value / 100f);

            // Centre the model's bounds on the pivot.
            _model.transform.localPosition = -_pivot.InverseTransformPoint(b.center);
        }

        // The world bounds of every mesh under root.
        static bool WorldMeshBounds(Transform root, out Bounds bounds)
        {
            bool any = false;
            bounds = default;
            foreach (var mf in root.GetComponentsInChildren<MeshFilter>(true))
            {
                if (mf.sharedMesh == null) continue;
                Add(ref bounds, ref any, mf.transform.localToWorldMatrix, mf.sharedMesh.bounds);
            }
            foreach (var skin in root.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (skin.sharedMesh == null) continue;
                Add(ref bounds, ref any, skin.transform.localToWorldMatrix, skin.sharedMesh.bounds);
            }
            return any;
        }

        // A trophy with no attach point to clone: copy its meshes standalone, with the
        // root's scale folded in, so it comes out the same size and shape either way.
        internal static GameObject MeshCopy(GameObject prefab)
        {
            var root = prefab.transform;
            var o = new GameObject("MoD_MeshCopy");
            o.transform.localScale = root.lossyScale;
            // Matrices are made relative to the prefab root, and the copy's root takes the root's
            // lossy scale, so parts keep the same size and placement they have in the prefab.
            var toRoot = root.worldToLocalMatrix;
            int n = 0;

            foreach (var mf in prefab.GetComponentsInChildren<MeshFilter>(true))
            {
                var r = mf.GetComponent<MeshRenderer>();
                if (mf.sharedMesh == null || r == null || !r.enabled) continue;
                if (!ActiveUpTo(mf.transform, root)) continue;
                AddPart(o.transform, toRoot * mf.transform.localToWorldMatrix, mf.sharedMesh, r.sharedMaterials);
                n++;
            }
            foreach (var skin in prefab.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (skin.sharedMesh == null || !skin.enabled) continue;
                if (!ActiveUpTo(skin.transform, root)) continue;
                AddPart(o.transform, toRoot * skin.transform.localToWorldMatrix, skin.sharedMesh, skin.sharedMaterials);
                n++;
            }

            // A copy with no parts is destroyed, and null is returned so the caller treats the
            // trophy as having nothing to draw.
            if (n > 0) return o;
            UnityEngine.Object.Destroy(o);
            return null;
        }

        static void AddPart(Transform parent, Matrix4x4 m, Mesh mesh, Material[] materials)
        {
            var part = new GameObject("part");
            part.transform.SetParent(parent, false);

            // The position is read from the matrix's translation column. Rotation and scale are
            // pulled apart from the same matrix, which holds only while the transform has no
            // shear.
            part.transform.localPosition = m.GetColumn(3);
            part.transform.localRotation = m.rotation;
            part.transform.localScale = m.lossyScale;
            part.AddComponent<MeshFilter>().sharedMesh = mesh;
            part.AddComponent<MeshRenderer>().sharedMaterials = materials;
        }

        // How the part under its attach point compares with the whole prefab's extent.
        // Only ratios clearly below 1 are used; anything else counts as 1.
        static float GroundRatio(GameObject prefab, Transform attach)
        {
            try
            {
                // Both measured in the prefab root's frame.
                var root = prefab.transform;
                float full = MeshExtent(root, root);
                float worn = MeshExtent(root, attach);
                // If either extent is close to zero, the ratio would be meaningless or would
                // divide by zero, so the size is left as it is.
                if (full <= 0.001f || worn <= 0.001f) return 1f;
                float r = worn / full;

                // A ratio of 0.95 or more is treated as 1, so a trophy whose attach part already
                // covers nearly the whole prefab is not shrunk for a tiny difference.
                return r < 0.95f ? r : 1f;
            }
            catch (Exception ex)
            {
                Plugin.Warn("Couldn't measure " + prefab.name + ": " + ex.Message);
                return 1f;
            }
        }

        // The largest bounds extent of the active, enabled meshes under `under`, in `space`'s
        // frame scaled by its lossy scale.
        static float MeshExtent(Transform space, Transform under)
        {
            bool any = false;
            Bounds b = default;
            // The lossy scale is applied after the root's world-to-local transform, so extents are
            // measured at the prefab's real size but in its own rotation.
            Matrix4x4 toSpace = Matrix4x4.Scale(space.lossyScale) * space.worldToLocalMatrix;
            foreach (var mf in under.GetComponentsInChildren<MeshFilter>(true))
            {
                if (mf.sharedMesh == null || !ActiveUpTo(mf.transform, space)) continue;
                var r = mf.GetComponent<Renderer>();
                if (r == null || !r.enabled) continue;
                Add(ref b, ref any, toSpace * mf.transform.localToWorldMatrix, mf.sharedMesh.bounds);
            }
            foreach (var skin in under.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (skin.sharedMesh == null || !skin.enabled || !ActiveUpTo(skin.transform, space)) continue;
                Add(ref b, ref any, toSpace * skin.transform.localToWorldMatrix, skin.sharedMesh.bounds);
            }
            if (!any) return 0f;
            return Mathf.Max(b.size.x, Mathf.Max(b.size.y, b.size.z));
        }

        static void Add(ref Bounds b, ref bool any, Matrix4x4 m, Bounds local)
        {
            var c = local.center;
            var e = local.extents;
            for (int i = 0; i < 8; i++)
            {
                // The three low bits of i choose the minimum or maximum on each axis, which gives
                // the eight corners of the box. Transforming the corners keeps the bounds correct
                // under rotation.
                var p = c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                var w = m.MultiplyPoint3x4(p);
                // The first point sets up the bounds, because the default bounds would otherwise
                // also include the origin.
                if (!any) { b = new Bounds(w, Vector3.zero); any = true; }
                else b.Encapsulate(w);
            }
        }

        // Inactive branches must not count towards size.
        internal static bool ActiveUpTo(Transform t, Transform root)
        {
            for (; t != null; t = t.parent)
            {
                // The walk stops at root, so whether objects above the prefab root are active does
                // not affect the result.
                if (!t.gameObject.activeSelf) return false;
                if (t == root) break;
            }
            return true;
        }

        internal static string BoneName(AttachPoint p)
        {
            switch (p)
            {
                case AttachPoint.Back: return "Spine2";
                case AttachPoint.Hips: return "Hips";
                case AttachPoint.LeftArm: return "LeftForeArm";
                case AttachPoint.RightArm: return "RightForeArm";
                case AttachPoint.LeftLeg: return "LeftLeg";
                case AttachPoint.RightLeg: return "RightLeg";
                default: return null; // Head is the helmet joint itself
            }
        }

        // The joint the trophy parents under; falls back to the helmet joint when the bone is missing.
        Transform FindJoint(AttachPoint p)
        {
            var head = HelmetJoint(_vis);
            string name = BoneName(p);
            if (name == null) return head;

            var bone = FindDeep(_vis.transform, name);
            if (bone == null)
            {
                Plugin.Warn(string.Format("Couldn't find the '{0}' bone for {1}; using the head instead.", name, p));
                return head;
            }
            return bone;
        }

        static Transform FindDeep(Transform t, string name)
        {
            if (t.name == name) return t;
            for (int i = 0; i < t.childCount; i++)
            {
                var found = FindDeep(t.GetChild(i), name);
                if (found != null) return found;
            }
            return null;
        }

        // The rotation from the character root into the joint, taken from the Player prefab's
        // rest pose so it doesn't depend on the current animation. Falls back to the live pose.
        Quaternion RestCharToJoint(Transform joint)
        {
            var root = _vis.transform;
            string path = "";
            // The path is built relative to the character root. For example,
            // "Visual/Armature/Hips/Spine" matches the same child on the Player prefab.
            for (var t = joint; t != null && t != root; t = t.parent)
                path = path.Length == 0 ? t.name : t.name + "/" + path;

            // The cache is keyed by path only and is shared by all characters. A live-pose
            // fallback is cached as well and will not be measured again.
            if (s_restCharToJoint.TryGetValue(path, out Quaternion cached)) return cached;

            GameObject player = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab("Player") : null;
            if (player == null && FejdStartup.instance != null)
                player = FejdStartup.instance.m_playerPrefab;

            var rest = player != null && path.Length > 0 ? player.transform.Find(path) : null;
            if (rest != null)
            {
                // This maps character-root space into joint space, so vectors in the character's
                // frame are multiplied by it to get joint-local ones.
                var q = Quaternion.Inverse(rest.rotation) * player.transform.rotation;
                s_restCharToJoint[path] = q;
                return q;
            }

            Plugin.Warn("Couldn't find '" + path + "' on the Player prefab; using the live pose.");
            var live = Quaternion.Inverse(joint.rotation) * root.rotation;
            s_restCharToJoint[path] = live;
            return live;
        }

        void Apply(Fit fit)
        {
            if (_pivot == null) return;

            // Offsets are in the character's frame, carried into the joint's and freed of its scale.
            var pos = (_bone == AttachPoint.Head ? new Vector3(0f, Plugin.AutoFitHeight.Value / 100f, Plugin.ForwardOffset.Value / 100f) : Vector3.zero) + fit.Offset;
            // Dividing by the joint scale stops the offsets from growing when the joint is scaled.
            // A 0.1 m offset on a joint with scale 2 becomes 0.05 local.
            _pivot.localPosition = (_charToJoint * pos) / _jointScale;

            _pivot.localRotation = BaseRotation(fit.Euler);
            _pivot.localScale = Vector3.one * (_autoScale * fit.Scale);
        }

        // The fit's rotation plus the configured tilt and facing, composed in the character's
        // frame and expressed in the joint's.
        Quaternion BaseRotation(Vector3 fitEuler)
        {
            Quaternion q = Quaternion.Euler(fitEuler) * ModelCorrection(_trophy)
                * Quaternion.AngleAxis(Plugin.Tilt.Value, Vector3.right)
                * Quaternion.AngleAxis(180f + Plugin.Facing.Value, Vector3.up);

            // A conjugation: the rotation is built in the character's frame and then re-expressed
            // in the joint's local frame.
            return _charToJoint * q * Quaternion.Inverse(_charToJoint);
        }

        static Quaternion ModelCorrection(string trophy)
        {
            return Quaternion.identity;
        }

        void ApplyHelmetHiding()
        {
            var helmet = HelmetInstance(_vis);
            bool hide = _model != null && _bone == AttachPoint.Head && Plugin.HideHelmet.Value;

            // A helmet hidden earlier is shown again if the equipped helmet has changed or hiding
            // no longer applies, so a stale helmet is never left hidden.
            if (_hiddenHelmet != null && (_hiddenHelmet != helmet || !hide))
            {
                _hiddenHelmet.SetActive(true);
                _hiddenHelmet = null;
            }

            // Only a helmet that is currently active is recorded, so one that was turned off
            // elsewhere is never switched back on by this code.
            if (hide && helmet != null && helmet.activeSelf)
            {
                helmet.SetActive(false);
                _hiddenHelmet = helmet;
            }
        }

        void Clear()
        {
            if (_pivot != null) UnityEngine.Object.Destroy(_pivot.gameObject);
            _pivot = null;
            _model = null;
            _fitRaw = null;

            // Whatever this component hid is shown again before the trophy goes away, including
            // when the component is destroyed.
            if (_hiddenHelmet != null) _hiddenHelmet.SetActive(true);
            _hiddenHelmet = null;
        }

        void OnDestroy() => Clear();

        // Marks every trophy as unknown so the next update rebuilds it.
        public static void RefreshAll()
        {
            // Sets a name no real trophy can match, so the next Show sees a change and calls
            // Rebuild even when the trophy and bone are the same.
            foreach (var visual in UnityEngine.Object.FindObjectsByType<TrophyVisual>(FindObjectsSortMode.None))
                visual._trophy = "\0";
        }
    }
}
