// A plain stand-in for the members of the Unity engine that the scripts in src/ use; Unity can't
// run here and is not rebuilt. It draws nothing: the engine's part (building the objects, sending
// Start and FixedUpdate, setting the statics) is done by its caller, as example/ does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class SerializeField : Attribute {
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute {
		public Type type { get; private set; }

		public RequireComponent(Type type) {
			this.type = type;
		}
	}

	public class GameObject {
		private List<Component> components = new List<Component>();
		public Transform transform { get; } = new Transform();

		public T GetComponent<T>() where T : Component {
			return (T)GetComponent(typeof(T));
		}

		private Component GetComponent(Type type) {
			return components.Find(type.IsInstanceOfType);
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		private Component AddComponent(Type type) {
			// As the engine does, the components that the type requires are added first.
			foreach(RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				if(GetComponent(require.type) == null) {
					AddComponent(require.type);
				}
			}
			Component component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		/// <summary>
		/// Calls the named method without arguments, public or not, on each component that has it.
		/// </summary>
		public void SendMessage(string methodName) {
			BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			foreach(Component component in components.ToArray()) {
				MethodInfo method = component.GetType().GetMethod(methodName, flags, null, Type.EmptyTypes, null);
				if(method != null) {
					method.Invoke(component, null);
				}
			}
		}
	}

	public class Component {
		public GameObject gameObject { get; internal set; }

		public Transform transform {
			get {
				return gameObject.transform;
			}
		}

		public Renderer renderer {
			get {
				return GetComponent<Renderer>();
			}
		}

		public T GetComponent<T>() where T : Component {
			return gameObject.GetComponent<T>();
		}
	}

	public class MonoBehaviour : Component {
	}

	/// <summary>
	/// The stand-in has no rotation: forward is always +z.
	/// </summary>
	public class Transform {
		public Vector3 position { get; set; }

		public Vector3 forward {
			get {
				return new Vector3(0, 0, 1);
			}
		}
	}

	/// <summary>
	/// A perspective camera at its transform's position, looking along forward.
	/// </summary>
	public class Camera : Component {
		public static Camera mainCamera { get; set; }
		public float fieldOfView { get; set; } = 60;
		public int pixelWidth { get; set; }
		public int pixelHeight { get; set; }

		public Vector3 ScreenToWorldPoint(Vector3 position) {
			// One screen pixel at depth d is 2·d·tan(fieldOfView/2)/pixelHeight world units.
			float unit = 2 * position.z * (float)Math.Tan(fieldOfView * Math.PI / 360) / pixelHeight;
			Vector3 eye = transform.position;
			return new Vector3(eye.x + (position.x - pixelWidth / 2f) * unit, eye.y + (position.y - pixelHeight / 2f) * unit, eye.z + position.z);
		}
	}

	public struct Plane {
		private Vector3 normal;
		private Vector3 point;

		public Plane(Vector3 normal, Vector3 point) {
			this.normal = normal;
			this.point = point;
		}

		/// <summary>
		/// Signed: positive on the side the normal points to.
		/// </summary>
		public float GetDistanceToPoint(Vector3 other) {
			float length = (float)Math.Sqrt(normal.x * normal.x + normal.y * normal.y + normal.z * normal.z);
			return (normal.x * (other.x - point.x) + normal.y * (other.y - point.y) + normal.z * (other.z - point.z)) / length;
		}
	}

	public struct Vector2 {
		public float x;
		public float y;
		public static Vector2 zero = new Vector2(0, 0);

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3 {
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static float Distance(Vector3 a, Vector3 b) {
			return (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
		}
	}

	public struct Color {
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public class Texture {
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
		}
	}

	public class Material {
		public Texture mainTexture { get; set; }
		public Color color { get; set; }
	}

	public class Mesh {
		public Vector3[] vertices { get; set; }
		public Vector2[] uv { get; set; }
		public int[] triangles { get; set; }
	}

	public class MeshFilter : Component {
		public Mesh mesh { get; set; }
	}

	public class Renderer : Component {
		public Material sharedMaterial { get; set; }
	}

	public class MeshRenderer : Renderer {
	}

	public static class Application {
		public static bool isPlaying { get; set; }
	}

	/// <summary>
	/// The screen is the main camera's pixel size.
	/// </summary>
	public static class Screen {
		public static int width {
			get {
				return Camera.mainCamera.pixelWidth;
			}
		}

		public static int height {
			get {
				return Camera.mainCamera.pixelHeight;
			}
		}
	}

	public static class Time {
		public static float fixedDeltaTime { get; set; } = 0.02f;
	}

	public class TextMesh : Component {
		public TextAnchor anchor { get; set; }
		public TextAlignment alignment { get; set; }
		public Font font { get; set; }
		public string text { get; set; }
		public int fontSize { get; set; }
		public float characterSize { get; set; }
	}

	public enum TextAnchor {
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}

	public enum TextAlignment {
		Left,
		Center,
		Right
	}

	public class Font {
	}
}
