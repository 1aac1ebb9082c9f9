using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 房间内的文字消息栏, 只保留最近 maxLines 行
/// </summary>
public class TextChat : MonoBehaviour {
    public UILabel content_txt;
    public int maxLines = 6;

    List<string> lines = new List<string>();

    public void MsgOutput(string msg) {
        lines.Add(msg);
        if (lines.Count > maxLines) {
            lines.RemoveAt(0);
        }
        content_txt.text = string.Join("\n", lines.ToArray());
    }

    public void Clear() {
        lines.Clear();
        content_txt.text = string.Empty;
    }
}
