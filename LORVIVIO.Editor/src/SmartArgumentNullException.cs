using System;
using System.Linq.Expressions;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// The exception thrown when a null argument is passed; the parameter name is taken from a
    /// lambda naming the argument (<c>() =&gt; argument</c>), so it stays right after a rename.
    /// </summary>
    public class SmartArgumentNullException : ArgumentNullException
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="SmartArgumentNullException"/> class.
        /// </summary>
        /// <param name="argument">
        /// A lambda returning the argument that was null.
        /// </param>
        public SmartArgumentNullException(Expression<Func<object>> argument)
            : base(GetName(argument))
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the name of the variable, field or property that the lambda returns.
        /// </summary>
        private static string GetName(Expression<Func<object>> argument)
        {
            Expression body = argument?.Body;
            UnaryExpression unary = body as UnaryExpression;
            if (unary != null && unary.NodeType == ExpressionType.Convert)
            {
                body = unary.Operand;
            }

            MemberExpression member = body as MemberExpression;
            return member != null ? member.Member.Name : null;
        }
        #endregion
    } // LORVIVIO.Editor.SmartArgumentNullException {Class}
} // LORVIVIO.Editor {Namespace}
