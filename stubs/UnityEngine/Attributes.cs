// Stand-in for the engine (UnityEngine): the attributes that FastControls puts on its saved fields.
using System;

namespace UnityEngine
{
	public class SerializeField : Attribute
	{
	}

	public class HideInInspector : Attribute
	{
	}

	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu( string menuName )
		{
		}
	}
}
