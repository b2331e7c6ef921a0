/*
 * Keeps a stack of inactive message boxes, created in Awake as children of this object.
 * GetMessageBox pops one and tracks it as spawned, returns null once the stack is empty, and does
 * not activate it. ReturnMessageBox deactivates the box, reparents it here keeping its world
 * position, and pushes it back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MessageBoxPool : MonoBehaviour {

    public MessageBox PoolingPrefab;
    public int PoolSize;

    public Stack<MessageBox> PooledObject = new Stack<MessageBox>();
    public List<MessageBox> SpawnedObject = new List<MessageBox>();

    private void Awake() {
        for (int i = 0; i < PoolSize; i++)
        {
            MessageBox instance = Instantiate<MessageBox>(PoolingPrefab, transform.position, Quaternion.identity);
            instance.transform.SetParent(transform, true);
            instance.gameObject.SetActive(false);
            PooledObject.Push(instance);
        }
    }

    public MessageBox GetMessageBox()
    {
        MessageBox pooledMessageBox = null;
        if (PooledObject.Count > 0){
            pooledMessageBox = PooledObject.Pop();
            SpawnedObject.Add(pooledMessageBox);
        }
        return pooledMessageBox;
    }


    public void ReturnMessageBox(MessageBox box)
    {
        if (SpawnedObject.Contains(box)){
            SpawnedObject.Remove(box);
        }

        box.gameObject.SetActive(false);
        box.transform.SetParent(transform, true);
        PooledObject.Push(box);
    }
}
