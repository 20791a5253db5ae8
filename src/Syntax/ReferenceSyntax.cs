using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace torneTec.Veos.Components.SimulationModuleManager.Syntax
{
    /// <summary>
    /// Recognises a member access "name.name". Any surrounding parentheses are taken into the match
    /// and therefore replaced along with it.
    /// </summary>
    class ReferenceSyntax : BaseSyntax
    {
        /// <summary>
        /// This function returns the ReferenceSyntax that describes a reference.
        /// </summary>
        /// <returns>Returns the ReferenceSyntax</returns>
        public override Regex RegularExpression()
        {
            // Syntax: "val.element" or "(val.element)"
            string refSyntax = @"(\(*([A-Za-z0-9_]{1,}\.{1,1}[A-Za-z0-9_]{1,})\)*)";
            // create the Regex object with the yet declared syntax
            Regex refRegex = new Regex(refSyntax);
            return refRegex;
        }

        /// <summary>
        /// Public.
        /// This function cuts out the right operand of a given element.
        /// </summary>
        /// <param name="expression">The expression whose right operand is to cut out</param>
        /// <returns>Returns the right operand</returns>
        public override string GetRightOperand(string expression)
        {
            Regex rightRegex = new Regex(@"\.{1,1}[A-Za-z0-9_]{1,}");
            Match right = rightRegex.Match(expression);
            // Requires ".name" in the expression, because a failed match has length 0 and
            // Substring then throws. In "(val.element)" the match ".element" gives "element".
            return expression.Substring(right.Index + 1, right.Length - 1);
        }

        /// <summary>
        /// Public.
        /// This function cuts out the left operand of a given element.
        /// </summary>
        /// <param name="expression">The expression whose left operand is to cut out</param>
        /// <returns>Returns the left operand</returns>
        public override string GetLeftOperand(string expression)
        {
            Regex leftRegex = new Regex(@"[A-Za-z0-9_]{1,}\.{1,1}");
            Match left = leftRegex.Match(expression);
            // Drops the trailing dot. In "a.b.c" only the first match "a." is used, which gives
            // "a".
            return expression.Substring(left.Index, left.Length - 1);
        }
    }
}
