/*
 * Implements the dispose pattern: Dispose() calls the virtual Dispose(true), which suppresses
 * finalization, while the finalizer passes false.
 */
namespace Ornithopter.Common {
    public class DisposableObject : System.IDisposable {
        public void Dispose()
        {
            Dispose(true);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                System.GC.SuppressFinalize(this);
            }
        }
        ~DisposableObject()
        {
            Dispose(false);
        }
    }
}
