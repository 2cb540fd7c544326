/*
 * Reflection helpers that let any object report whether its runtime type, or one of its public
 * properties, carries a given attribute, and read that attribute's "Value" property as a string,
 * int or bool. Each call starts from obj.GetType(), looks up the property by name, fetches the
 * attribute instance and reads Value through reflection. No state is kept, so calls need no
 * particular order.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata.Ecma335;


namespace WelnoTix.Attributes;

    public static class ObjectExtender
    {
        public static bool HasAttribute(this object obj, Type attributeType)
        {

            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            if (attributeType == null)
                throw new ArgumentNullException(nameof(attributeType));
            // Checking the type up front gives a clear argument error naming attributeType before
            // any reflection lookup runs.
            if (!typeof(Attribute).IsAssignableFrom(attributeType))
                throw new ArgumentException("The specified type is not an Attribute.", nameof(attributeType));
            Type objType = obj.GetType();

            // Attribute.IsDefined on a Type also searches base classes, so an attribute declared
            // inheritable on a parent class counts for a derived object.
            return Attribute.IsDefined(objType, attributeType);

        }

        public static bool HasAttribute(this object obj, string propertyName, Type attributeType)
        {
            Type objType = obj.GetType();

            // A name that matches no public property on the runtime type gives false below rather
            // than an exception, so callers can probe optional properties.
            PropertyInfo? prInfo = objType.GetProperty(propertyName);
        
            if(prInfo == null)
                return false;
        
            return Attribute.IsDefined(prInfo, attributeType) ;
        }
        ///<summary>
        /// Retrieves the value of a specified attribute from a property of an object
        /// </summary>
        public static string AttributeValueString(this object obj, string propertyName, Type attributeType)
        {
            Type objectType = obj.GetType();
            PropertyInfo? property = objectType.GetProperty(propertyName);
            if (property == null)
            {
                throw new ArgumentException($"Property '{propertyName}' does not exist on type '{objectType.FullName}'.");
            }

            var attribute = property.GetCustomAttribute(attributeType);
            if(attribute is null)
            {
                throw new ArgumentException($"Attribute '{attributeType.Name}' is not applied to property '{propertyName}'.");
            }

            // Only a public property named Value whose type is exactly string matches. For
            // example, ListSource("Customers") yields "Customers", while TextBoxHeight has an int
            // Value and fails here.
            var TheProperty = attributeType.GetProperty("Value",typeof(string));
            if (TheProperty == null)
            {
                throw new InvalidOperationException($"Attribute '{attributeType.Name}' does not contain a 'Value' property of type string.");
            }

            if (TheProperty.GetValue(attribute) is not string value)
            {
                throw new InvalidOperationException($"The 'Value' property of attribute '{attributeType.Name}' is null or not a string.");
            }

            return value;
        }

        public static int AttributeValueInt(this object obj, string propertyName, Type attributeType)
        {
            Type objectType = obj.GetType();
            PropertyInfo? property = objectType.GetProperty(propertyName);
            if (property == null)
            {
                throw new ArgumentException($"Property '{propertyName}' does not exist on type '{objectType.FullName}'.");
            }

            var attribute = property.GetCustomAttribute(attributeType);
            if (attribute is null)
            {
                throw new ArgumentException($"Attribute '{attributeType.Name}' is not applied to property '{propertyName}'.");
            }

            // This is the int counterpart for attributes such as TextBoxHeight and its int Value.
            var TheProperty = attributeType.GetProperty("Value", typeof(int));
            if (TheProperty == null)
            {
                throw new InvalidOperationException($"Attribute '{attributeType.Name}' does not contain a 'Value' property of type string.");
            }
            var iv = TheProperty.GetValue(attribute);

            // The boxed value is formatted and parsed back to an int: TextBoxHeight(120) gives
            // 120, then "120", then 120.
            return int.Parse(iv.ToString());
        }

        public static bool AttributeValueBool(this object obj, string propertyName, Attribute attribute)
        {
            Type objectType = obj.GetType();
            PropertyInfo? property = objectType.GetProperty(propertyName);
            if (property == null)
            {
                throw new ArgumentException($"Property '{propertyName}' does not exist on type '{objectType.FullName}'.");
            }

            // The attribute found on the property must equal the passed instance. Attribute.Equals
            // compares type and field values, so a separately constructed attribute with the same
            // arguments matches.
            var pattr = property.GetCustomAttribute(attribute.GetType());
            if (pattr is null || pattr.Equals(attribute) is false)
            {
                throw new ArgumentException($"Attribute '{attribute.GetType().Name}' is not applied to property '{propertyName}'.");
            }

            var TheProperty = attribute.GetType().GetProperty("Value", typeof(string));
            if (TheProperty == null)
            {
                throw new InvalidOperationException($"Attribute '{attribute.GetType().Name}' does not contain a 'Value' property of type string.");
            }

            // Value is read from the passed instance, which the equality check above ties to the
            // applied one.
            if (TheProperty.GetValue(attribute) is not string value)
            {
                throw new InvalidOperationException($"The 'Value' property of attribute '{attribute.GetType().Name}' is null or not a string.");
            }

            // Only the exact lowercase text "true" returns true. "True", "TRUE" or "1" all give
            // false.
            return value == "true"; // Assuming "Value" is a string that can be converted to a boolean
        }
    }
