/*
 * Pairs a resource path with a creation callback. GetInstance only calls that callback and does
 * nothing when it is null.
 */
using UnityEngine;

public class ViewInfo {

    /// <summary>
    /// Resource 里面的路径
    /// </summary>
    public string Path;

    private System.Action createMethod;

    public ViewInfo(string path, System.Action create)
    {
        Path     = path;
        createMethod = create;
    }

    public void GetInstance()
    {
        if (createMethod != null)
        {
            createMethod();
        }
    }

}
