using System;

namespace libdict
{
    public partial class EuLibs
    {
        public void GetNextReciteCard()
        {
            throw new NotImplementedException("Review cards: issue 8.");
        }
    }
}
