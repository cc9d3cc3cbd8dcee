/*
 * Keeps inactive instances of a prefab under a parent on a stack; GetObject pops and activates
 * one, and PutObject deactivates one and pushes it back. The pool starts with initialSize
 * instances and adds another batch of initialSize whenever it runs empty, so it grows but never
 * shrinks.
 */
using System.Collections.Generic;
using UnityEngine;

public class ComponentPool<T> where T : Component
{
    private Stack<T> stack;
    private int initialSize;
    private GameObject prefab;
    private GameObject parent;

    public ComponentPool(int initialSize, GameObject prefab, GameObject parent)
    {
        this.stack = new Stack<T>(initialSize);
        this.initialSize = initialSize;
        this.prefab = prefab;
        this.parent = parent;

        ReplenishContainer();
    }

    public T GetObject()
    {
        if (this.stack.Count == 0)
        {
            Debug.LogWarning("ComponentPool<" + typeof(T) + "> got empty, replenishing.");
            // With initialSize zero, nothing is added and the following Pop throws on the empty
            // stack.
            this.ReplenishContainer();
        }

        T obj = this.stack.Pop();
        obj.gameObject.SetActive(true);
        return obj;
    }

    public void PutObject(T obj)
    {
        obj.gameObject.SetActive(false);
        this.stack.Push(obj);
    }

    private void ReplenishContainer()
    {
        for (int i = 0; i < this.initialSize; i ++)
        {
            var o = Helpers.InstantiateToParent(this.prefab, this.parent);
            o.gameObject.SetActive(false);
            this.stack.Push(o.GetComponent<T>());
        }
    }
}
