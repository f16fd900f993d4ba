/*
 * Gathers disposable nodes in a context that disposes each of them when it is disposed. It also
 * keeps an unmanaged UTF-16 copy of a managed string, whose address is written through a caller's
 * char pointer, until the buffer is disposed or finalized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr.interop
{
    internal class context_node_base
    {
        public static bool _Needs_Context = true;
    }

    public class marshal_context : IDisposable
    {
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        /// <summary>
        /// Dispose every node held by the context
        /// </summary>
        private void ReleaseContextNodes()
        {
            foreach (object node in _clean_up_list)
            {
                // Nodes that do not implement IDisposable are skipped, so the list may also hold
                // plain objects.
                IDisposable disposable = node as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseContextNodes();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    internal class StringMarshalBuffer : context_node_base, IDisposable
    {
        private IntPtr _ip;

        public unsafe StringMarshalBuffer(char** _to_object, string _from_object)
        {
            // Allocates a null-terminated copy that stays valid until FreeBuffer runs.
            _ip = Marshal.StringToHGlobalUni(_from_object);
            *_to_object = (char*)_ip.ToPointer();
        }

        /// <summary>
        /// Free the unmanaged string buffer
        /// </summary>
        private void FreeBuffer()
        {
            // Zeroing after the free turns a second Dispose, or the later finalizer, into a no-op
            // instead of a double free.
            if (_ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_ip);
                _ip = IntPtr.Zero;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Runs on both paths, because the buffer is unmanaged and must also be freed from the
            // finalizer.
            FreeBuffer();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~StringMarshalBuffer()
        {
            Dispose(false);
        }
    }
}
