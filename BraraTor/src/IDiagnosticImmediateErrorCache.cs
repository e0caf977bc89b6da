/*
 * Per-customer collector of typed immediate errors. Callers add errors and ask whether handling is
 * required. They can then build a diagnostic mail subject and body from a CommonDiagnostic and
 * clear the errors for that alias.
 */
using DorneNia.Types;
using System;

namespace BraraTor
{
    public interface IDiagnosticImmediateErrorCache
    {
        void AddMailDiagnosticError(ImmediateErrorType errorType, String error, String customerAlias);
        bool ImmediateErrorHandlingRequired(String customerAlias);       
        String BuildImmediateErrorDiagnosicSubject(CommonDiagnostic dc, String customerAlias);
        String BuildImmediateErrorDiagnosicBody(CommonDiagnostic dc, String customerAlias);
        void ClearImmediateErrors(String customerAlias);        
    }
}
