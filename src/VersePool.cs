/*
 * Keeps a fixed set of reusable instances of one prefab, created inactive under this object at
 * Start. GetPooledObject hands out the first one not active in the hierarchy, and
 * DeActivateAllPooledObjects returns them all at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class VersePool : MonoBehaviour
{
    public List<GameObject> objectPool = new List<GameObject>();
    public GameObject objectToPool;
    public int startAmount = 26;

    private void Start()
    {
        for (int a = 0; a < startAmount; a++)
        {
                GameObject obj = Instantiate(objectToPool, transform, false);
                objectPool.Add(obj);
                obj.transform.SetParent(transform);
                
                obj.SetActive(false);
            
        }
    }

    public GameObject GetPooledObject()
    {
        for (int i = 0; i < objectPool.Count; i++)
        {
            // activeInHierarchy also counts parents, so while this object is inactive every pooled
            // object looks free.
            if (!objectPool[i].activeInHierarchy)
            {
                return objectPool[i];
            }
        }
        // The pool never grows: once all startAmount objects are active, callers get null.
        return null;
    }

    public void DeActivateAllPooledObjects ()
    {
        for (int i=0; i < objectPool.Count; i++)
        {
            objectPool[i].SetActive(false);
        }
    }
}
