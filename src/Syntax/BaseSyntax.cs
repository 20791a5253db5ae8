using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
namespace torneTec.Veos.Components.SimulationModuleManager.Syntax {
    /// <summary>
    /// This abstract class builds the base of Syntax classes that allow an analysis of an expression.
    /// </summary>
    abstract class BaseSyntax {
        /// <summary>
        /// This function returns a Regex that describes the respective syntax.
        /// </summary>
        /// <returns>Returns the Regex</returns>
        public abstract Regex RegularExpression();
        /// <summary>
        /// This function cuts out the right operand of a given element.
        /// </summary>
        /// <param name="expression">The expression whose right operand is to cut out</param>
        /// <returns>Returns the right operand</returns>
        public abstract string GetRightOperand(string expression);
        /// <summary>
        /// This function cuts out the left operand of a given element.
        /// </summary>
        /// <param name="expression">The expression whose left operand is to cut out</param>
        /// <returns>Returns the left operand</returns>
        public abstract string GetLeftOperand(string expression);
        /// <summary>
        /// This functions executes the RegularExpression()-function to get the Regex, put it on an expression, check if the
        /// syntax is in the expression and replace it in this case.
        /// </summary>
        /// <param name="expression">The expression you want to analyse</param>
        /// <returns>Returns the match of the successful handled syntax</returns>
        public virtual Match ExecuteRegularExpression(ref string expression) {
            // RegularExpression().Match(expression) checks if the syntax can be found in the expression
            Match regExResult = RegularExpression().Match(expression);

            // If it is true, the syntax in the expression is to replace. It goes on with the next syntax.
            if (regExResult.Success) {
                // Only the first occurrence is replaced. The placeholder is itself a valid name,
                // so a later call can match it again: "a.b.c" becomes "Expression.c", and the next
                // call reduces that as well.
                expression = expression.Remove(regExResult.Index, regExResult.Value.Length);
                expression = expression.Insert(regExResult.Index, "Expression");
            }

            // The match is returned even when it failed, so callers must check Success. Its Index
            // and Value refer to the expression as it was before the replacement.
            return regExResult;
        }
   }
}
