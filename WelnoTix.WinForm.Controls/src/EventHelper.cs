using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq;
using System;

namespace WelnoTix.WinForm.Controls
{
	/// <summary>
	/// Reflection helpers for attaching event handlers by name and testing whether a control has
	/// handlers.
	/// </summary>
	public static class EventHelper
	{
		/// <summary>
		/// Adds EventHandler to event by name.
		/// 
		/// If Invalid object is provided or invalid event name - ArgumentException will be thrown
		/// </summary>
		/// <param name="obj">any type of object</param>
		/// <param name="eventName">name of event in provided object</param>
		/// <param name="handler">Delegate to add as EventHandler to provided event.</param>
		public static void AddEventHandler(object obj, string eventName, Delegate handler)
		{
			if (obj == null) {
				throw new ArgumentNullException("obj");
			}
			if (eventName == null) {
				throw new ArgumentNullException("eventName");
			}
			if (handler == null) {
				throw new ArgumentNullException("handler");
			}
			Type type = obj.GetType();
			// Only public events are found, as GetEvent uses the default public binding.
			EventInfo eventInfo = type.GetEvent(eventName);
			if (eventInfo == null) {
				throw new ArgumentException(string.Format("Event '{0}' is not defined by type '{1}'", eventName, type.Name));
			}
			eventInfo.AddEventHandler(obj, handler);
		}
		/// <summary>
		/// eventName is the name of a private static key field such as "EventClick", not the
		/// event's public name.
		/// </summary>
		public static bool HasEventHandler(this Control control, string eventName)
        {
			// Component.Events is protected, so it is read by reflection to get the handler list.
			PropertyInfo p = typeof(Component).GetProperty("Events",
				BindingFlags.NonPublic | BindingFlags.Instance);
			//the eventhandlerlist of the control
			EventHandlerList listEventDelegates =
				(EventHandlerList)p.GetValue(control, null);
			//static field -> second parameter is null!

			FieldInfo mi;
			// ComboBox keys are looked up on ComboBox and then on Control, other controls on Control,
			// so keys of other subclasses are not found.
			if ((control as System.Windows.Forms.ComboBox) != null)
            {
				mi = typeof(System.Windows.Forms.ComboBox).GetField(eventName, BindingFlags.Static | BindingFlags.NonPublic)
					?? typeof(System.Windows.Forms.Control).GetField(eventName, BindingFlags.Static | BindingFlags.NonPublic);
			}
			else
			{
				mi = typeof(System.Windows.Forms.Control).GetField(eventName, BindingFlags.Static | BindingFlags.NonPublic);
			}
			
			object key;
			// An unknown key name leaves mi null and this line throws NullReferenceException.
			key = mi.GetValue(null);

			Delegate eventDelegate = listEventDelegates[key];
			return (eventDelegate != null && eventDelegate.GetInvocationList().Any());
		}
	}
}
