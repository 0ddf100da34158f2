using UnityEngine;

namespace Assets.Scripts.Player
{
    /// <summary>
    /// Суть, сделать менее синтаксический сахар. Больше Python - like
    /// =)
    /// </summary>
    /// 
    public static class Extensions
    {
        /// <summary>
        /// Some game objects have multiple meshes attached to different
        /// game objects in the hierarchy, this will go through and get the bounds
        /// of every mesh attached to children of the target transform and return to you
        /// the complete bounds of the object.
        /// </summary>
        /// <param name="transform">Game object to find bounds center of</param>
        /// <returns>Returns the filled bounds</returns>
        public static Bounds GetBoundsOfAllChildrens(this Transform transform)
        {
            // Starts as a zero-size box at the object's position. That box is returned when there
            // are no renderers.
            var bounds = new Bounds(transform.position, Vector3.zero);

            if (transform.renderer != null)
            {
                bounds = new Bounds(transform.renderer.bounds.center, transform.renderer.bounds.size);
            }

            var renderers = transform.GetComponentsInChildren<Renderer>();

            // Without its own renderer, the box is seeded from the first renderer, so the empty
            // box at the pivot is not encapsulated. GetComponentsInChildren also includes the
            // transform's own renderer.
            if (transform.renderer == null && renderers.Length > 0)
            {
                bounds = renderers[0].bounds;
            }

            foreach (var render in renderers)
            {
                bounds.Encapsulate(render.bounds);
            }

            return bounds;
        }

        public static void ChangeAlpha(this Material mat, float alpha)
        {
            // Only alpha changes; the RGB of "_Color" is kept.
            var oldColor = mat.GetColor("_Color");
            var smoothColor = new Color(oldColor.r, oldColor.g, oldColor.b, alpha);
            mat.SetColor("_Color", smoothColor);
        }

        public static float DistanceTo(this Vector3 posFrom, Vector3 posTo)
        {
            return Vector3.Distance(posFrom, posTo);
        }

        /// <summary>
        /// Passed by ref so the caller's vector changes. It must be called on a variable, not on a
        /// property such as transform.position.
        /// </summary>
        public static void SetX(this ref Vector3 pos, float x)
        {
            pos = new Vector3(x, pos.y, pos.z);
        }

        public static void SetY(this ref Vector3 pos, float y)
        {
            pos = new Vector3(pos.x, y, pos.z);
        }

        public static void SetZ(this ref Vector3 pos, float z)
        {
            pos = new Vector3(pos.x, pos.y, z);
        }
    }
}
