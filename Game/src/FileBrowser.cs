using System;
using System.IO;
using UnityEngine;

/// <summary>
/// IMGUI file picker starting in the current folder: its folders, then its files. A double click
/// opens a folder or hands a file's full path to the callback; ".." goes up to the parent folder.
/// </summary>
public class FileBrowser
{
    Rect rect;
    string title;
    Action<string> callback;

    string current;
    string[] folders;
    string[] files;
    string[] names;
    int selected;
    Vector2 scroll;

    public FileBrowser(Rect rect, string title, Action<string> callback)
    {
        this.rect = rect;
        this.title = title;
        this.callback = callback;
        Open(Directory.GetCurrentDirectory());
    }

    void Open(string path)
    {
        current = path;
        selected = -1;
        folders = Directory.GetDirectories(path);
        files = Directory.GetFiles(path);
        names = new string[folders.Length + files.Length];
        for (int i = 0; i < folders.Length; i++)
            names[i] = Path.GetFileName(folders[i]) + "/";
        for (int i = 0; i < files.Length; i++)
            names[folders.Length + i] = Path.GetFileName(files[i]);
    }

    void OnDoubleClick(int index)
    {
        if (index < folders.Length)
            Open(folders[index]);
        else
            callback(files[index - folders.Length]);
    }

    public void OnGUI()
    {
        GUILayout.BeginArea(rect);
        GUILayout.Label(title);
        GUILayout.Label(current);
        if (GUILayout.Button("..") && Directory.GetParent(current) != null)
            Open(Directory.GetParent(current).FullName);
        scroll = GUILayout.BeginScrollView(scroll);
        // A double click that opened a folder keeps Open's cleared selection.
        string[] listed = names;
        int clicked = GUILayoutx.SelectionList(selected, names, OnDoubleClick);
        if (names == listed)
            selected = clicked;
        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }
}
