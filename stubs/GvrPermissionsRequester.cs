// Stand-in for the permission plugin (not the plugin): nothing is granted at start, and a request
// grants what it asks for, as a user tapping Allow, calling back at once.
using System;
using System.Collections.Generic;
using System.Linq;

public class GvrPermissionsRequester
{
    /// <summary>The answer for one requested permission.</summary>
    public class PermissionStatus
    {
        public PermissionStatus(string name, bool granted) { Name = name; Granted = granted; }

        public string Name { get; private set; }
        public bool Granted { get; private set; }
    }

    readonly HashSet<string> _granted = new HashSet<string>();

    /// <summary>Stand-in only: settable, so a test can start again from nothing granted.</summary>
    public static GvrPermissionsRequester Instance { get; set; } = new GvrPermissionsRequester();

    public bool IsPermissionGranted(string permission) { return _granted.Contains(permission); }

    /// <summary>Grants every name and calls back with one status per name, in order.</summary>
    public void RequestPermissions(string[] permissionArray, Action<PermissionStatus[]> callback)
    {
        _granted.UnionWith(permissionArray);
        callback(permissionArray.Select(p => new PermissionStatus(p, true)).ToArray());
    }
}
