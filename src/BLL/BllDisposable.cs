using System;

namespace BLL
{
    /// <summary>
    /// Base of the three job classes. It holds no resources of its own: every job closes and
    /// disposes the connection it is handed, so Dispose has nothing left to release.
    /// </summary>
    public class BllDisposable : IDisposable
    {
        // Book type code of the client book, the only book the bonus import accepts.
        public string gscmbBooktype_Client = "01";

        public BllDisposable()
        {
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
