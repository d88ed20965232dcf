// Stand-in for Unity's Addressables package: the only assets are blank sprite sheets (the art is missing); handles complete on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string PrimaryKey { get; }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None = 0, Succeeded = 1, Failed = 2 }

    public struct AsyncOperationHandle<TObject>
    {
        internal sealed class Operation
        {
            internal TObject result;
            internal AsyncOperationStatus status;
            internal bool done;
            internal Action<AsyncOperationHandle<TObject>> completed;
        }

        readonly Operation op;

        // The operation ends with the given status and result at the next frame.
        internal AsyncOperationHandle(AsyncOperationStatus status, TObject result)
        {
            var o = new Operation();
            op = o;
            EngineLoop.Post(() =>
            {
                o.status = status;
                o.result = result;
                o.done = true;
                var handlers = o.completed;
                o.completed = null;
                handlers?.Invoke(new AsyncOperationHandle<TObject>(o));
            });
        }

        AsyncOperationHandle(Operation o) { op = o; }

        public TObject Result { get { return op.result; } }
        public AsyncOperationStatus Status { get { return op.status; } }
        public bool IsDone { get { return op.done; } }

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                if (op.done) value(this);
                else op.completed += value;
            }
            remove { op.completed -= value; }
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public const int SheetSize = 1000;

        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
        {
            // Any key succeeds with one location named key.ToString(), unlike Addressables, which
            // gives an empty list for an unknown key.
            return new AsyncOperationHandle<IList<IResourceLocation>>(AsyncOperationStatus.Succeeded, new List<IResourceLocation> { new Location(key.ToString()) });
        }

        /// <summary>A Sprite[] key gives a sheet of blank sprites named "&lt;key&gt;_0" to "&lt;key&gt;_999" (what the card sets index); nothing else is found.</summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            // Only Sprite[] loads here; other types fail with a default result, and any key
            // succeeds, unlike Addressables, which loads any asset type but fails an unknown key.
            if (typeof(TObject) != typeof(Sprite[])) return new AsyncOperationHandle<TObject>(AsyncOperationStatus.Failed, default(TObject));
            var sheet = new Sprite[SheetSize];
            for (int i = 0; i < SheetSize; i++) sheet[i] = new Sprite { name = key + "_" + i };
            return new AsyncOperationHandle<TObject>(AsyncOperationStatus.Succeeded, (TObject)(object)sheet);
        }

        sealed class Location : IResourceLocation
        {
            public Location(string key) { PrimaryKey = key; }
            public string PrimaryKey { get; }
        }
    }
}
