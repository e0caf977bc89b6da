/*
 * Plain model of an organisation with its contact points and an error text; every property is
 * nullable.
 */
using System.Collections.Generic;

namespace TalriRel.Models
{
    public class Organisation
    {
        public string? Cvr { get; set; }
        public string? Name { get; set; }
        public List<OrganisationContactPoint>? OrganisationContactPoints { get; set; }

        public string? InfoOnError { get; set; }
    }
}
