using UnityEngine;

/// <summary>
/// Generic parent for singletons.
/// Once the Instance property is used, a game object is created to hold the component if needed.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Singleton<T> {
    public static T Instance {
        get {
            // If the singleton object was destroyed (e.g. when switching between stories), create a new one.
            if (_instance == null) {
                _instance = FindObjectOfType (typeof(T)) as T;
                if (_instance == null) {
                    Debug.LogError ("Can't find instance of " + typeof(T) + ".");
                    return null;
                }
            }

            return _instance;
        }
    }

    public static T InstanceIfAny {
        get {
            if (_instance == null) {
                return null;
            }

            return _instance;
        }
    }

    public virtual void Awake() {
        // When singletons are the only objects to be loaded between scenes, duplicates are destroyed.
        if (_instance == null) {
            _instance = this as T;
        } else if (_instance != this as T) {
            Destroy (gameObject);
            return;
        }
        
        Instance.AwakeSingleton();
    }
    
    public virtual void AwakeSingleton() {
        
    }

    private static T _instance;
}
