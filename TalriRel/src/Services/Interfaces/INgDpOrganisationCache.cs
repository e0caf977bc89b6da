/*
 * Cache contract. Get takes a fetchData delegate returning an Organisation and yields a
 * MemoLimitation for a recipient and contact point.
 */
using System;
using DorneNia.Types;
using TalriRel.Models;

namespace TalriRel.Services.Interfaces
{
    public interface INgDpOrganisationCache
    {
        void Add(Organisation org);
        MemoLimitation Get(string recipient, string contactPointId, Func<Organisation> fetchData);
    }
}
