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
        #region Sync and account (issue 5)

        public IAsyncOperation<int> StartSync()
        {
            return Task.FromException<int>(new NotImplementedException("Sync: issue 5.")).AsAsyncOperation();
        }

        public Task LogOut(bool cleanLocalWords)
        {
            return Task.FromException(new NotImplementedException("Log-out: issue 5."));
        }

        public string GenerateAuthorizationHead(string url)
        {
            throw new NotImplementedException("Authorization header: issue 5.");
        }

        #endregion
    }
}
