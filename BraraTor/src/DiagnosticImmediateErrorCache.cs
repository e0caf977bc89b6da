using Castle.Core;
using DorneNia;
using DorneNia.Container;
using DorneNia.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BraraTor
{
    /// <summary>
    /// Singleton, so the errors of every customer are kept until the customer's errors are
    /// cleared; the shared state is guarded by lock(this).
    /// </summary>
    [Service(typeof(IDiagnosticImmediateErrorCache), Lifestyle = LifestyleType.Singleton)]
    public class DiagnosticImmediateErrorCache : IDiagnosticImmediateErrorCache
    {
        private const string TabSpaces = "    ";

        /// <summary>
        /// Keyed by customer alias, then by error type; each list keeps its errors in the order
        /// they were added.
        /// </summary>
        private Dictionary<string, Dictionary<ImmediateErrorType, List<ImmediateMailDiagnosticError>>> errors = new Dictionary<string, Dictionary<ImmediateErrorType, List<ImmediateMailDiagnosticError>>>();

        public void AddMailDiagnosticError(ImmediateErrorType errorType, String error, String customerAlias)
        {
            lock (this)
            {
                if (!errors.TryGetValue(customerAlias, out var customerErrors))
                {
                    customerErrors = new Dictionary<ImmediateErrorType, List<ImmediateMailDiagnosticError>>();
                    errors[customerAlias] = customerErrors;
                }
                if (!customerErrors.TryGetValue(errorType, out var typeErrors))
                {
                    typeErrors = new List<ImmediateMailDiagnosticError>();
                    customerErrors[errorType] = typeErrors;
                }
                typeErrors.Add(new ImmediateMailDiagnosticError() { Error = error });
            }
        }

        public bool ImmediateErrorHandlingRequired(String customerAlias)
        {
            lock (this)
            {
                return errors.TryGetValue(customerAlias, out var customerErrors) && customerErrors.Values.Any(e => e.Count > 0);
            }
        }

        public String BuildImmediateErrorDiagnosicSubject(CommonDiagnostic dc, String customerAlias)
        {
            lock (this)
            {
                return $"IXNEBEX immediate error report for {dc.Customer} ({customerAlias}): {CountErrors(customerAlias)} error(s)";
            }
        }

        /// <summary>
        /// Lists the number of errors per type, and each error text when the diagnostic asks for
        /// DetailedError. The errors written are marked with the time they were handled.
        /// </summary>
        public String BuildImmediateErrorDiagnosicBody(CommonDiagnostic dc, String customerAlias)
        {
            lock (this)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine($"Immediate errors for {dc.Customer} ({customerAlias}): {CountErrors(customerAlias)}");
                if (errors.TryGetValue(customerAlias, out var customerErrors))
                {
                    DateTime now = Time.Now();
                    foreach (var typeErrors in customerErrors.Where(e => e.Value.Count > 0))
                    {
                        sb.AppendLine();
                        sb.AppendLine($"{typeErrors.Key}: {typeErrors.Value.Count}");
                        foreach (var error in typeErrors.Value)
                        {
                            if (dc.DetailedError)
                            {
                                sb.AppendLine(TabSpaces + error.Error);
                            }
                            error.HandlingTime = now;
                        }
                    }
                }
                return sb.ToString();
            }
        }

        public void ClearImmediateErrors(String customerAlias)
        {
            lock (this)
            {
                errors.Remove(customerAlias);
            }
        }

        private int CountErrors(string customerAlias)
        {
            return errors.TryGetValue(customerAlias, out var customerErrors) ? customerErrors.Values.Sum(e => e.Count) : 0;
        }
    }
}
