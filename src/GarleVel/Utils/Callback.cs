using UnityEngine;

namespace GarleVel.Utils
{
	/// <summary>
	/// A Callback for regular game manager commands
	/// </summary>
	public class Callback
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GarleVel.Utils.Callback"/> class.
		/// </summary>
		public Callback ()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="GarleVel.Utils.Callback"/> class.
		/// </summary>
		/// <param name="obj">Object.</param>
		/// <param name="msg">Message.</param>
		public Callback (GameObject obj, string msg)
		{
			TargetObject = obj;
			Message = msg;
		}

		/// <summary>
		/// Gets or sets the target object.
		/// </summary>
		/// <value>The target object.</value>
		public GameObject TargetObject { get; set; }
		/// <summary>
		/// Gets or sets the message.
		/// </summary>
		/// <value>The message.</value>
		public string Message { get; set; }

		/// <summary>
		/// Invokes the command without any parameters
		/// </summary>
		public void Invoke ()
		{
			// Calls the method named Message on every component of TargetObject. With the default
			// options, Unity reports an error when no component has that method.
			TargetObject.SendMessage (this.Message);
		}

		/// <summary>
		/// Invokes the command with the specified parameter
		/// </summary>
		public void Invoke (object param)
		{
			TargetObject.SendMessage (this.Message, param);
		}

		/// <summary>
		/// Invokes the command, with the specified options
		/// </summary>
		/// <param name="options">Options.</param>
		public void Invoke (object param, SendMessageOptions options)
		{
			// Pass DontRequireReceiver to skip the error when no component has the method.
			TargetObject.SendMessage (this.Message, param, options);
		}
	}
}
