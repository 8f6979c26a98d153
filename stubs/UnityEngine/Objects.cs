// Stand-in for the engine (UnityEngine): objects, components and the camera. The host side (the
// example or a test) creates the objects and calls Awake, Update and the rest through SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private bool mDestroyed = false;

		/// <summary>
		/// Marks the object destroyed at once; from then on it compares equal to null.
		/// </summary>
		public static void Destroy( Object obj )
		{
			if( (object)obj != null ){
				obj.mDestroyed = true;
			}
		}

		public static bool operator ==( Object a, Object b )
		{
			bool aIsNull = (object)a == null || a.mDestroyed;
			bool bIsNull = (object)b == null || b.mDestroyed;
			if( aIsNull || bIsNull ){
				return aIsNull && bIsNull;
			}
			return (object)a == (object)b;
		}

		public static bool operator !=( Object a, Object b )
		{
			return !( a == b );
		}

		public override bool Equals( object other )
		{
			return base.Equals( other );
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject{ get; internal set; }

		public T GetComponent<T>() where T : class
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component
	{
		public bool enabled{ get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class Transform : Component
	{
		public Vector3 position;
	}

	public class GameObject : Object
	{
		public int layer;

		private List<Component> mComponents = new List<Component>();

		public GameObject()
		{
			AddComponent<Transform>();
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			mComponents.Add( component );
			return component;
		}

		public T GetComponent<T>() where T : class
		{
			foreach( Component component in mComponents ){
				if( component is T ){
					return component as T;
				}
			}
			return null;
		}

		public T[] GetComponents<T>() where T : class
		{
			List<T> found = new List<T>();
			foreach( Component component in mComponents ){
				if( component is T ){
					found.Add( component as T );
				}
			}
			return found.ToArray();
		}

		/// <summary>
		/// Calls the parameterless method of that name, private or not and wherever it is declared
		/// in the class chain, on each MonoBehaviour of this object.
		/// </summary>
		public void SendMessage( string methodName )
		{
			foreach( MonoBehaviour behaviour in GetComponents<MonoBehaviour>() ){
				for( Type type = behaviour.GetType(); type != null; type = type.BaseType ){
					MethodInfo method = type.GetMethod( methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null );
					if( method != null ){
						method.Invoke( behaviour, null );
						break;
					}
				}
			}
		}
	}

	public enum CameraClearFlags
	{
		SolidColor,
		Nothing
	}

	public class Camera : Behaviour
	{
		/// <summary>
		/// Set by the host side; the engine would find the enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main{ get; set; }

		public float depth;
		public CameraClearFlags clearFlags;
		public bool orthographic;
		public int cullingMask;
		public float orthographicSize;
	}
}
