using System;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Elrenex.Unity.Addressable
{
    /// <summary>
    /// A loaded asset with the handle that keeps it loaded; disposing releases the handle, so use
    /// it within a using statement.
    /// </summary>
    public class LoadAssetResult<TObject> : IDisposable where TObject : UnityEngine.Object
    {
        public TObject Result { get; }

        public AsyncOperationHandle<TObject> Handle { get; }

        public LoadAssetResult(TObject result, AsyncOperationHandle<TObject> handle)
        {
            Result = result;
            Handle = handle;
        }

        /// <summary>
        /// Releases the handle once; later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (Handle.IsValid())
            {
                Addressables.Release(Handle);
            }
        }
    }
}
