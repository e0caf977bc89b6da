using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Runtime.CompilerServices;
using LorveTix.Migrations;

namespace LorveTix.Migrations
{
    public sealed partial class DigitalPostConfigSupport : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(DigitalPostConfigSupport));

        string IMigrationMetadata.Id
        {
            get { return "201401111144081_DigitalPostConfigSupport"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
