/*
 * Supplies an HtLogger subclass for use under the Unity3D namespace.
 */
namespace HTMLEngine.Unity3D 
{
    using UnityEngine;

	public class Unity3DLogger : HtLogger
	{
	    public Unity3DLogger()
	    {
	    }

		public override void Log( HtLogLevel level, string message )
        {

        }
	}

}
