using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine;
using WestModel;

/// <summary>
/// What the tests use to build the parts of a scene that no scene file builds here, and to reach
/// the members the views keep to themselves.
/// </summary>
internal static class Scene
{
	private const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

	internal static void SetField(object target, string name, object value)
	{
		target.GetType().GetField(name, Members).SetValue(target, value);
	}

	internal static T GetField<T>(object target, string name)
	{
		return (T)target.GetType().GetField(name, Members).GetValue(target);
	}

	internal static void SetProperty(object target, Type type, string name, object value)
	{
		type.GetProperty(name, Members | BindingFlags.Static).SetValue(target, value);
	}

	internal static object Call(object target, string method, params object[] args)
	{
		return target.GetType().GetMethod(method, Members).Invoke(target, args);
	}

	internal static DrillModelResult Execute(DrillModelManager manager, BaseModel.ModelCommand command)
	{
		return ((DrillModelCommandRespond)manager.ExecuteCommand(command)).GetModelResult();
	}

	/// <summary>
	/// Runs frames until the condition holds or the time is up.
	/// </summary>
	internal static bool RunUntil(Func<bool> condition, int millis = 15000)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!condition() && watch.ElapsedMilliseconds < millis)
		{
			FrameLoop.Step();
			Thread.Sleep(10);
		}
		return condition();
	}

	/// <summary>
	/// Calls a view's (protected) button handler as its button would.
	/// </summary>
	internal static void Handle(object view, string handler, GUIEventTarget target = null)
	{
		Call(view, handler, target, "click");
	}

	/// <summary>
	/// Presses and releases a button the way NGUI does: the press takes the GUI target, the click fires.
	/// </summary>
	internal static void Click(GUIEventTarget button)
	{
		button.gameObject.SendMessage("OnPress", true);
		button.gameObject.SendMessage("OnClick");
		button.gameObject.SendMessage("OnPress", false);
	}

	/// <summary>
	/// The Startup scene's objects as the start program makes them: Loading with its doors camera,
	/// LocalizationManager, FrameRateLogic, AssetBundleLoader and the GameManager that starts the game.
	/// </summary>
	internal static GameManager CreateStartupScene()
	{
		new GameObject("Loading").AddComponent<Loading>().doorsCamera = new GameObject("DoorsCamera").AddComponent<Camera>();
		new GameObject("LocalizationManager").AddComponent<LocalizationManager>();
		new GameObject("FrameRateLogic").AddComponent<FrameRateLogic>();
		new GameObject("AssetBundleLoader").AddComponent<AssetBundleLoader>();
		return new GameObject("GameManager").AddComponent<GameManager>();
	}

	internal static T AddDisabled<T>(string name) where T : MonoBehaviour
	{
		T component = new GameObject(name).AddComponent<T>();
		component.enabled = false;
		return component;
	}

	internal static Clickable AddButton(string name, GameObject parent)
	{
		Clickable button = new GameObject(name).AddComponent<Clickable>();
		button.transform.parent = parent.transform;
		return button;
	}

	/// <summary>
	/// The HUD's confirmation popup with its OK and Cancel buttons, past its opening frames.
	/// </summary>
	internal static Clickable AddConfirmation(TownHUD hud)
	{
		GameObject popup = new GameObject("Confirmation");
		hud.confirmation = popup.AddComponent<Confirmation>();
		hud.confirmation.panel = popup.AddComponent<UIPanel>();
		Clickable ok = AddButton("OK", popup);
		hud.confirmation.clickableOK = ok;
		hud.confirmation.clickableCancel = AddButton("Cancel", popup);
		FrameLoop.Run(15);
		return ok;
	}

	/// <summary>
	/// Gives the empty inspector fields (public or [SerializeField]) of a scene object what the
	/// scene would: an empty array or list, a plain object, or a component (a button for a GUI
	/// target) filled in turn down to the given depth, whose project behaviours stay disabled.
	/// The parts go under the object, so that its copies get their own, unless they are shared.
	/// </summary>
	internal static T Fill<T>(T target, int depth = 2, bool partsShared = false) where T : Component
	{
		foreach (FieldInfo field in target.GetType().GetFields(Members))
		{
			if ((!field.IsPublic && !field.IsDefined(typeof(SerializeField))) || field.GetValue(target) != null)
				continue;
			Type type = field.FieldType;
			GameObject part = null;
			if (type.IsArray)
				field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
			else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				field.SetValue(target, Activator.CreateInstance(type));
			else if (type == typeof(GameObject))
				field.SetValue(target, part = new GameObject(field.Name));
			else if (type == typeof(Transform))
				field.SetValue(target, (part = new GameObject(field.Name)).transform);
			else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
			{
				Component component = new GameObject(field.Name).AddComponent(type == typeof(GUIEventTarget) ? typeof(Clickable) : type);
				if (component is MonoBehaviour && !(component is GUIEventTarget) && type.Assembly == typeof(GameManager).Assembly)
					((MonoBehaviour)component).enabled = false;
				field.SetValue(target, component);
				part = component.gameObject;
				if (depth > 0)
					Fill(component, depth - 1, partsShared);
			}
			if (part != null && !partsShared)
				part.transform.parent = target.transform;
		}
		return target;
	}

	/// <summary>
	/// What a prefab holds: its view, disabled, its fields filled.
	/// </summary>
	internal static T Prefab<T>(GameObject prefab) where T : MonoBehaviour
	{
		prefab.SetActive(false);
		T view = Fill(prefab.AddComponent<T>());
		view.enabled = false;
		prefab.SetActive(true);
		return view;
	}

	/// <summary>
	/// A view on an object of its own, disabled, its fields filled.
	/// </summary>
	internal static T View<T>() where T : MonoBehaviour
	{
		return Fill(AddDisabled<T>(typeof(T).Name));
	}

	/// <summary>
	/// A filled view that runs: its Start and opening frames have passed.
	/// </summary>
	internal static T StartedView<T>() where T : MonoBehaviour
	{
		T view = View<T>();
		view.enabled = true;
		FrameLoop.Run(15);
		return view;
	}
}
