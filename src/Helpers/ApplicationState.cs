/*
 * Keeps process-wide values in HttpContext.Current.Application, so all requests share them, and
 * they can only be used while a current HTTP context exists. Each property reads and writes one
 * fixed key. The nullable getters return null when nothing has been stored or the stored value has
 * another type.
 */
using System;
using System.Web;

namespace ExchangeCloudConnector.Helpers
{
    public class ApplicationState
    {
        public virtual bool AutoDiscoverCompleted
        {
            get
            {
                // A missing or non-bool value reads as false, so autodiscovery counts as not done
                // until something sets it to true.
                return (HttpContext.Current.Application["AutoDiscoverCompleted"] as bool?) == true;
            }
            set
            {
                HttpContext.Current.Application["AutoDiscoverCompleted"] = value;
            }
        }

        public virtual LicenseKeyValidation? LastLicenseValidationResult
        {
            get
            {
                return HttpContext.Current.Application["LastLicenseValidationResult"] as LicenseKeyValidation?;
            }
            set
            {
                HttpContext.Current.Application["LastLicenseValidationResult"] = value;
            }
        }

        public virtual DateTime? LastLicenseValidationDate
        {
            get
            {
                return HttpContext.Current.Application["LastLicenseValidationDate"] as DateTime?;
            }
            set
            {
                HttpContext.Current.Application["LastLicenseValidationDate"] = value;
            }
        }

	    public virtual Uri EwsUrl
	    {
		    get
		    {
				return HttpContext.Current.Application["EwsUri"] as Uri;
		    }
		    set
		    {
				HttpContext.Current.Application["EwsUri"] = value;
		    }
	    }
    }
}
