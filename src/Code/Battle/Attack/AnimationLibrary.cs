using System.Collections.Generic;
using UnityEngine;

// tk2d 动画库的加载与缓存 (Resources/Anim/<名字>)
public class AnimationLibrary
{
	public delegate void tk2dSpriteAnimationDelegate(tk2dSpriteAnimation lib);

	private static Dictionary<string, tk2dSpriteAnimation> libs = new Dictionary<string, tk2dSpriteAnimation>();
	private static tk2dSpriteAnimation _emptyLib;

	// 找不到动画库时使用的空库
	public static tk2dSpriteAnimation emptyLib
	{
		get
		{
			if (_emptyLib == null)
			{
				_emptyLib = new GameObject("emptyLib").AddComponent<tk2dSpriteAnimation>();
			}
			return _emptyLib;
		}
	}

	// 找到动画库时回调并返回true
	public static bool LoadAnimationLibrary(string name, tk2dSpriteAnimationDelegate callback)
	{
		tk2dSpriteAnimation lib;
		if (!libs.TryGetValue(name, out lib) || lib == null)
		{
			lib = Resources.Load<tk2dSpriteAnimation>("Anim/" + name);
			if (lib == null)
			{
				return false;
			}
			libs[name] = lib;
		}
		callback(lib);
		return true;
	}
}
