using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace torneTec.Veos.Components.SimulationModuleManager.Syntax
{
    /// <summary>
    /// Recognises an array element written either with brackets or as a pointer offset, with any
    /// surrounding parentheses taken into the match.
    /// </summary>
    class ArraySyntax : BaseSyntax
    {
        /// <summary>
        /// This function returns the ArraySyntax that describes an array element.
        /// </summary>
        /// <returns>Returns the ArraySyntax</returns>
        public override Regex RegularExpression()
        {
            // Syntax 1: "val[0]" or "(val[0])"
            // Syntax 2: "*(val+0)" or "*(*(val+0))"
            string arraySyntax = @"(\(*([A-Za-z0-9_]{1,}\[{1,1}[0-9]{1,}\]{1,1})\)*)|(\*{1,1}\(*([A-Za-z0-9_]{1,}\+{1,1}[0-9]{1,})\)*)";
            // create the Regex object with the yet declared syntax
            Regex arrayRegex = new Regex(arraySyntax);
            return arrayRegex;
        }

        /// <summary>
        /// Public.
        /// This function cuts out the right operand of a given element.
        /// </summary>
        /// <param name="expression">The expression whose right operand is to cut out</param>
        /// <returns>Returns the right operand</returns>
        public override string GetRightOperand(string expression)
        {
            Regex arrayRightRegex = new Regex(@"\[{1,1}[0-9]{1,}\]{1,1}");
            Match arrayRight = arrayRightRegex.Match(expression);
            if (arrayRight.Success)
            {
                // Drops the brackets around the index: in "val[12]" the match "[12]" gives "12".
                return expression.Substring(arrayRight.Index + 1, arrayRight.Length - 2);
            }

            arrayRightRegex = new Regex(@"\+{1,1}[0-9]{1,}");
            arrayRight = arrayRightRegex.Match(expression);
            if (arrayRight.Success)
            {
                // Skips the plus sign: in "*(val+5)" the match "+5" gives "5".
                return expression.Substring(arrayRight.Index + 1, arrayRight.Length - 1);
            }

            // Neither form is present, so index 0 is assumed.
            return "0";
        }

        /// <summary>
        /// Public.
        /// This function cuts out the left operand of a given element.
        /// </summary>
        /// <param name="expression">The expression whose left operand is to cut out</param>
        /// <returns>Returns the left operand</returns>
        public override string GetLeftOperand(string expression)
        {
            Regex arrayLeftRegex = new Regex(@"[A-Za-z0-9_]{1,}\[{1,1}");
            Match arrayLeft = arrayLeftRegex.Match(expression);
            if (arrayLeft.Success)
            {
                return expression.Substring(arrayLeft.Index, arrayLeft.Length - 1);
            }

            // The pointer form has no bracket, so the first name is taken: "*(val+0)" gives "val".
            // With no name at all, the failed match gives an empty string.
            arrayLeftRegex = new Regex(@"[A-Za-z0-9_]{1,}");
            arrayLeft = arrayLeftRegex.Match(expression);
            return expression.Substring(arrayLeft.Index, arrayLeft.Length);
        }
    }
}
