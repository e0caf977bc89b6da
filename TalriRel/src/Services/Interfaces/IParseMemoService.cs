/*
 * Contract for reading a MeMo message header from a stream.
 */
using System.IO;
using Dk.Digst.Digital.Post.Memolib.Model;
using DorneNia.Container;

namespace TalriRel.Services.Interfaces
{
    public interface IParseMemoService
    {
        Message ParseMemoHeader(Stream memoStream);
    }
}
