using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static readonly object lockObject = new object();

    private static T instance;
    
    public static T Shared
    {
        get { return instance; }
    }

    public Singleton()
    {

    }

    protected virtual void Awake()
    {
        lock(lockObject)
        {
            if(null == instance)
            {
                //find if the shard is already running or not
                instance = (T)FindObjectOfType(typeof(T));
                //dont destroy this
                DontDestroyOnLoad(gameObject);
                //Configure the instance name
                Shared.name = "(singleton) " + typeof(T);
            } else {
                //destroy this.
                Destroy(gameObject);
                gameObject.name="Destroyed";
            }
        }
    }
}
