using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;

namespace libdict
{
    public partial class EuLibs
    {
        #region Review cards (issue 8) and licence (issue 9)

        public void GetNextReciteCard()
        {
            throw new NotImplementedException("Review cards: issue 8.");
        }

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

        #endregion
    }
}
