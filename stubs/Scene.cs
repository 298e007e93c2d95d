// A plain stand-in for the Unity engine: a top-down camera, ray casts against boxes, a
// straight-line NavMeshAgent, and the animator and renderer fields the scripts set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // Looks straight down; 20 pixels a world unit, the screen's centre under the camera.
    public class Camera : Component
    {
        const float scale = 20;

        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        public Ray ScreenPointToRay(Vector3 point)
        {
            Vector3 at = transform.position;
            return new Ray { origin = new Vector3(at.x + (point.x - Screen.width / 2f) / scale, at.y, at.z + (point.y - Screen.height / 2f) / scale) };
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 at = transform.position;
            return new Vector3((world.x - at.x) * scale + Screen.width / 2f, (world.z - at.z) * scale + Screen.height / 2f, at.y - world.y);
        }
    }

    // Points straight down from its origin.
    public struct Ray
    {
        public Vector3 origin;
    }

    public struct RaycastHit
    {
        public BoxCollider collider;
    }

    public class BoxCollider : Component
    {
        public Vector3 center, size = new Vector3(1, 1, 1);
    }

    public static class Physics
    {
        // The nearest box below the ray's origin whose x and z span hold it.
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = default;
            float nearest = float.MaxValue;
            Vector3 o = ray.origin;
            foreach (BoxCollider box in Engine.Active<BoxCollider>())
            {
                Vector3 c = box.transform.position + box.center;
                float distance = o.y - (c.y + box.size.y / 2);
                if (Math.Abs(o.x - c.x) <= box.size.x / 2 && Math.Abs(o.z - c.z) <= box.size.z / 2 && distance >= 0 && distance < nearest)
                {
                    nearest = distance;
                    hit.collider = box;
                }
            }
            return hit.collider != null;
        }
    }

    public class Animator : Component
    {
        public float speed = 1;
    }

    public class MeshRenderer : Component
    {
        Material[] shared, own;

        // Reading gives this renderer its own copies, so painting one leaves the others alone.
        public Material[] materials
        {
            get => own ??= shared.Select(m => new Material(m)).ToArray();
            set { shared = value; own = null; }
        }
    }

    public class Material : Object
    {
        public Color color = new Color(1, 1, 1);
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(string name) => this.name = name;

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            floats = new Dictionary<string, float>(source.floats);
        }

        public void SetFloat(string property, float value) => floats[property] = value;
    }
}

namespace UnityEngine.AI
{
    // Walks straight toward its destination at its speed.
    public class NavMeshAgent : Component
    {
        public float speed = 3.5f;
        public Vector3 velocity;
        Vector3? destination;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        internal void Move()
        {
            if (destination is not Vector3 target)
                return;
            Vector3 way = target - transform.position;
            float step = speed * 0.02f;
            Vector3 move = way.magnitude <= step ? way : way * (step / way.magnitude);
            velocity = move * 50;
            transform.position += move;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
        public Color color = new Color(1, 1, 1);
    }

    public class CanvasScaler : Component
    {
        public Vector2 referenceResolution;
    }
}
