/*
 * Wraps GvrPermissionsRequester so that a set of permissions can be requested from a coroutine.
 * Create checks the permission names and builds a request. Send forwards the names and returns a
 * yield instruction that keeps waiting until the requester's callback has copied each returned
 * status into results. IsPermissionGranted checks a single permission directly. Both Send and
 * IsPermissionGranted throw NullReferenceException when no requester instance exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Braribex.Luceo
{
    /// <summary>
    /// A coroutine can yield this object, and Unity resumes the coroutine once isDone becomes true.
    /// </summary>
    public class PermissionRequestAsyncOperation : CustomYieldInstruction
    {
        public bool isDone { get; set; }
        public override bool keepWaiting
        {
            get
            {
                return !isDone;
            }
        }
    }
    public class PermissionRequest
    {
        private string[] permissionArray;
        public string error;
        public PermissionRequest()
        {
        }

        public Status[] results { get; set; }
        
        /// <summary>
        /// Throws ArgumentNullException for a null array and for any null or empty name. An empty
        /// array passes the check.
        /// </summary>
        public static PermissionRequest Create(string[] permissionArray)
        {
            if (permissionArray == null)
            {
                throw new System.ArgumentNullException("permissionArray");
            }

            foreach (string permission in permissionArray)
            {
                if (string.IsNullOrEmpty(permission))
                {
                    throw new System.ArgumentNullException("permissionArray element");
                }
            }
            
            PermissionRequest inst = new PermissionRequest();
            inst.permissionArray = permissionArray;

            return inst;
        }

        public PermissionRequestAsyncOperation Send()
        {
            GvrPermissionsRequester prInstance = GvrPermissionsRequester.Instance;
            if (prInstance == null)
            {
                throw new NullReferenceException("GvrPermissionsRequester instance is null");
            }
            
            var ret = new PermissionRequestAsyncOperation();

            // results is assigned only inside this callback, so it stays null until the returned
            // operation reports done.
            prInstance.RequestPermissions(permissionArray, (GvrPermissionsRequester.PermissionStatus[] results) => {
                List<Status> statusList = new List<Status>();
                foreach (var status in results)
                {
                    statusList.Add(new Status(status));
                }

                this.results = statusList.ToArray();
                ret.isDone = true;
            });

            return ret;
        }

        public static bool IsPermissionGranted(string permission)
        {
            GvrPermissionsRequester prInstance = GvrPermissionsRequester.Instance;
            if (prInstance == null)
            {
                throw new NullReferenceException("GvrPermissionsRequester instance is null");
            }
            return prInstance.IsPermissionGranted(permission);
        }

        /// <summary>
        /// Holds the name and granted flag of one permission, copied from the requester's status or
        /// given directly.
        /// </summary>
        public class Status
        {
            public readonly string name;
            public readonly bool granted;

            public Status(string name, bool granted)
            {
                this.name = name;
                this.granted = granted;
            }
            public Status(GvrPermissionsRequester.PermissionStatus status)
            {
                this.name = status.Name;
                this.granted = status.Granted;
            }
        }
        
    }
}
