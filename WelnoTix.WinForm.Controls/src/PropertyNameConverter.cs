/*
 * Supplies the designer's property grid with a drop-down of property names. The names are taken
 * from the type of the object named by the edited instance's ObjectName property. That type is
 * looked up on the designer root type, first as a field and then as a property, and otherwise as a
 * container component whose site name matches. When no type is found, the base converter's values
 * are used instead.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;

namespace WelnoTix.WinForm.Controls
{
    public class PropertyNameConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;

        /// <summary>
        /// Non-exclusive, so names not in the list can still be typed.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => false;

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (context == null || context.Instance == null)
            {
                return base.GetStandardValues(context);
            }

            var objectName = context.Instance.GetType().GetProperty("ObjectName")?.GetValue(context.Instance) as string;
            if (string.IsNullOrWhiteSpace(objectName))
            {
                return base.GetStandardValues(context);
            }

            IDesignerHost host = context.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host == null)
            {
                return base.GetStandardValues(context);
            }

            var resolver = host.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
            // The type resolution service is tried first, and the root component's runtime type is
            // the fallback.
            var rootType = resolver?.GetType(host.RootComponentClassName, false) ?? host.RootComponent?.GetType();
            Type objectType = null;

            if (rootType != null)
            {
                var field = rootType.GetField(objectName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    objectType = field.FieldType;
                }

                if (objectType == null)
                {
                    objectType = rootType.GetProperty(objectName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.PropertyType;
                }
            }

            if (objectType == null)
            {
                var component = host.Container.Components.OfType<IComponent>()
                    .FirstOrDefault(c => c.Site?.Name?.Equals(objectName, StringComparison.OrdinalIgnoreCase) == true);
                objectType = component?.GetType();
            }

            if (objectType == null)
            {
                return base.GetStandardValues(context);
            }

            // Only public instance properties that can be both read and written are listed, sorted
            // by name.
            var names = objectType.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.CanRead && p.CanWrite)
                .Select(p => p.Name)
                .OrderBy(n => n)
                .ToList();

            return new StandardValuesCollection(names);
        }
    }
}
