/*
 * Plain data holder for a certificate's name, thumbprint, validity dates and status; Revoked is
 * nullable, so an unknown revocation status can be kept apart from true or false.
 */
using System;

namespace SyraVan.Certificates {
    public class CertInfo {
        public string Name {
            get;
            set;
        }

        public string Thumbprint {
            get;
            set;
        }

        public DateTime ValidTo {
            get;
            set;
        }

        public DateTime ValidFrom {
            get;
            set;
        }

        public bool? Revoked {
            get;
            set;
        }

        public bool ValidWithinInterval {
            get;
            set;
        }
    }
}
