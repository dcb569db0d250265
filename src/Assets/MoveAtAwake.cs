/*
 * On Awake, moves this object under the scene object named by mstrNewParentsName, or logs an error
 * when no such object exists.
 */
using UnityEngine;

public class MoveAtAwake : MonoBehaviour
{
    public string mstrNewParentsName = "_RootLandscapeObjects";
    
    private void Awake()
    {
        // GameObject.Find only finds active objects, so an inactive parent counts as missing.
        GameObject newParent = GameObject.Find(mstrNewParentsName);
        if (newParent != null) 
        {
            transform.parent = newParent.transform;
        }
        else 
        {
            Debug.LogError("Couldn't find \"" + mstrNewParentsName + "\" for " + name);
        }
    }
}
