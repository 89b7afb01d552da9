using System.Collections.Generic;

/// <summary>
/// A specail list for preview storage
/// </summary>
public class StackList<T> : List<T>
{
    /// <summary>
    /// 将 T 插入第一位  
    /// </summary>
    public void Push(T obj)
    {
        // Index 0 is the top, so Push, Peek and Pop all work on the front of the list.
        Insert(0, obj);
    }

    public T Peek()
    {
        // Peek and Pop on an empty list throw an out-of-range exception.
        return this[0];
    }

    /// <summary>
    /// 移除第一位 并且返回
    /// </summary>
    public T Pop() {

        T t = this[0];
        RemoveAt(0);
        return t;
    }

}
