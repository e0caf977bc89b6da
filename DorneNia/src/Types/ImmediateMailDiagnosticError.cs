/*
 * One diagnostic error message together with the time it was handled.
 */
namespace DorneNia.Types
{
    using System;

    public class ImmediateMailDiagnosticError
    {
        public DateTime HandlingTime { get; set; }
        public string Error { get; set; }
    }
}
