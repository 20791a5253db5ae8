// Stand-in for torneTec.Veos.Common.Libraries.WcfTypes, the VEOS platform's message types, which can't be had here.
namespace torneTec.Veos.Common.Libraries.WcfTypes
{
    #region Using Directives

    using System.Collections.Generic;

    #endregion

    /// <summary>The severity of a message.</summary>
    public enum Severity
    {
        SeverityError,
        SeverityInformation,
    }

    /// <summary>How a message is shown to the user.</summary>
    public enum DialogFormat
    {
        DialogOk,
        DialogDetail,
    }

    /// <summary>
    /// A message of a module, identified by its module name, module numbers and message code.
    /// </summary>
    public class OffSimRawMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OffSimRawMessage"/> class.
        /// </summary>
        /// <param name="severity">The severity of the message.</param>
        public OffSimRawMessage(Severity severity)
        {
            this.Severity = severity;
            this.Parameters = new List<string>();
        }

        public Severity Severity { get; private set; }

        public string ModuleName { get; set; }

        public int MainModuleNumber { get; set; }

        public int SubModuleNumber { get; set; }

        public int MessageCode { get; set; }

        public DialogFormat DialogFormat { get; set; }

        public IList<string> Parameters { get; private set; }

        /// <summary>
        /// Adds a parameter to the message text.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void AddParameter(string parameter)
        {
            this.Parameters.Add(parameter);
        }
    }
}
