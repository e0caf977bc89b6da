namespace DorneNia
{
    using System;
    using System.Linq.Expressions;
    using System.Reflection;

    public class Reflect
    {
        /// <summary>
        /// Returns the property name from the object.
        /// </summary>
        public static string Path<T>(Expression<Func<T, object>> expression)
        {
            return GetPropertyName(expression);
        }

        /// <summary>
        /// Return value of property. Uses reflection.
        /// </summary>
        public static object Value(object obj, string path)
        {
            // Each dot-separated part is read as a public instance property of the current value's
            // runtime type. A null obj or path throws before any lookup.
            foreach (var part in path.Split('.'))
            {
                var type = obj.GetType();
                var info = type.GetProperty(part);

                // An unknown property name yields null, which looks the same as a property whose
                // value is null.
                if (info == null)
                {
                    return null;
                }

                obj = info.GetValue(obj, null);

                // Stops at the first null in the chain, so "A.B.C" with a null A returns null
                // instead of throwing.
                if (obj == null)
                {
                    break;
                }
            }

            return obj;
        }

        private static string GetPropertyName(Expression expression)
        {
            if (expression == null)
            {
                return "";
            }

            // Lambda (probably not converted from a Func into an Expression)
            if (expression is LambdaExpression)
            {
                expression = ((LambdaExpression)expression).Body;
            }

            // We might actually have a unary conversion wrapping a MemberExpression. If so, get it out.
            if (expression is UnaryExpression)
            {
                // Value-type members are boxed to object through a Convert node; unwrapping it
                // exposes the member access.
                expression = ((UnaryExpression)expression).Operand;
            }
            if (expression is MemberExpression)
            {
                // Recurses toward the parameter and joins member names with dots, so x => x.A.B
                // gives "A.B". The parameter itself yields "" and adds no leading dot.
                return GetPropertyName(((MemberExpression)expression).Expression) + 
                    (string.IsNullOrEmpty(GetPropertyName(((MemberExpression)expression).Expression)) ? "" : ".")
                    + ((MemberExpression)expression).Member.Name;
            }

            // Method calls, constants and other expression kinds give an empty name rather than an
            // error.
            return "";
        }
    }
}
