using System;
using System.Threading.Tasks;

namespace libdict
{
    public partial class EuLibs
    {
        public bool IsProVersion()
        {
            throw new NotImplementedException("Licence: issue 9.");
        }

        public string GetMachineCode()
        {
            throw new NotImplementedException("Licence: issue 9.");
        }

        public Task<int> StartVerifyLicense(string code)
        {
            return Task.FromException<int>(new NotImplementedException("Licence: issue 9."));
        }

        public Task<int> GetLicensePackage(string code)
        {
            return Task.FromException<int>(new NotImplementedException("Licence: issue 9."));
        }
    }
}
