/*
 * Supplies the design-time property grid with a drop-down of member names for a string property.
 * The names are the public instance fields and readable properties of the class being designed
 * whose types pass IsBindableType, sorted by name. The list is not exclusive, so other text may
 * still be typed. Without a context, instance, designer host or resolvable type, the base
 * converter's values are returned instead.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;

namespace WelnoTix.WinForm.Controls
{
    public class ObjectNameConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            => true;

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            => false;

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (context is null || context.Instance is null)
            {
                return base.GetStandardValues(context);
            }

            if (context.GetService(typeof(IDesignerHost)) is not IDesignerHost host)
            {
                return base.GetStandardValues(context);
            }

            // The class named by RootComponentClassName is looked up first; the root component's
            // own runtime type is used only when that lookup gives null.
            Type? type =
                host.GetService(typeof(ITypeResolutionService)) is ITypeResolutionService trs
                    ? trs.GetType(host.RootComponentClassName, throwOnError: false)
                    : null;

            type ??= host.RootComponent?.GetType();

            if (type is null)
            {
                return base.GetStandardValues(context);
            }

            var names = new List<string>();

            // Add public fields
            names.AddRange(
                type.GetFields(BindingFlags.Public | BindingFlags.Instance)
                    .Where(f => IsBindableType(f.FieldType))
                    .Select(f => f.Name));

            // Add public properties
            names.AddRange(
                type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && IsBindableType(p.PropertyType))
                    .Select(p => p.Name));

            return new StandardValuesCollection(
                names.OrderBy(n => n).ToList());
        }

        private static bool IsBindableType(Type t)
        {
            // Allow BindingList<MyEntity>, List<string>, etc.
            if (t.IsGenericType)
            {
                var args = t.GetGenericArguments();
                // A single-argument generic is judged by its argument, so BindingList<Customer>
                // follows Customer, while generics with two arguments, such as Dictionary, are
                // rejected.
                return args.Length == 1 && IsBindableType(args[0]);
            }

            // Ignore primitives, strings, objects, UI controls
            if (t.IsPrimitive) return false;
            if (t == typeof(string)) return false;
            if (t == typeof(object)) return false;
            // Types in the global namespace have a null Namespace and are rejected before the
            // prefix tests.
            if (t.Namespace == null) return false;

            // Ignore classes inside these namespaces
            if (t.Namespace.StartsWith("System.Windows.Forms")) return false;
            if (t.Namespace.StartsWith("System.ComponentModel")) return false;
            if (t.Namespace.StartsWith("System.Collections")) return false;
            // These are prefix tests, so subnamespaces are rejected too; a non-primitive type from
            // any other namespace, such as System.DateTime or System.Decimal, passes.
            if (t.Namespace.StartsWith("System.Drawing")) return false;

            // Everything else (your entity classes) is allowed
            return true;
        }
    }
}
