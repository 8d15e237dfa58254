/*
 * Tracks sessions whose client sockets should be watched until a deadline: each request's raw
 * client socket is mapped to a descriptor holding the session and an absolute end tick, added
 * under a shared lock, and then ReSelect is called.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;

#pragma warning disable 1591

namespace Fiddler
{
   internal class BabySitter
   {
      // To avoid messing with things which are waiting on the client, we use a simple object for locking.
      object _objectForLocking = new object();

      private Thread _threadDispatcher = null;
      struct Descriptor
      {
         public Session oS;
         public Socket sockWaitOn;
         public UInt64 ulEndWaitAt;
      }

      Dictionary<Socket, Descriptor> _dictToWatch = new Dictionary<Socket, Descriptor>();

      public void WaitOnClient(Session _inSession, UInt64 ulWaitMS)
      {
         Socket oS = _inSession.oRequest.pipeClient.GetRawSocket();

         // The deadline is an absolute tick value; for example, a current tick of 10000 with
         // ulWaitMS of 5000 gives 15000.
         Descriptor oDesc = new Descriptor {oS = _inSession, sockWaitOn = oS, ulEndWaitAt = Utilities.GetTickCount() + ulWaitMS};

         lock (_objectForLocking)
         {
            // Add throws if this socket is already being watched, so each socket can appear only
            // once.
            _dictToWatch.Add(oS, oDesc);
         }
         ReSelect();
      }

      private void ReSelect()
      {
        
      }
   }
}
