using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;

namespace BaseModel
{
	public delegate void ModelChangeEventHandler(ModelObject model, string changed, object args);

	/// <summary>
	/// What a model object and a model list share: the manager and the lifecycle they hand to their parts.
	/// </summary>
	internal interface IModelNode
	{
		void SetManager(ModelManager manager);
		void Start();
		void Tick(long deltaTime);
	}

	/// <summary>
	/// Base of every model. Set up in this order: SetManager, Initialize, links, Start.
	/// The parts a model owns are its saved properties (public, settable, not [JsonIgnore]) that hold a
	/// ModelObject or a ModelList; SetManager, Start and Tick are handed on to them.
	/// </summary>
	public abstract class ModelObject : IModelNode
	{
		static readonly Dictionary<Type, PropertyInfo[]> partProperties = new Dictionary<Type, PropertyInfo[]>();
		static readonly IModelLogger consoleLogger = new ModelLogger();

		protected bool started;
		List<IModelNode> modelObjects;

		public event ModelChangeEventHandler Changed;

		[JsonIgnore]
		public ModelManager Manager { get; private set; }

		/// <summary>
		/// Given by the manager in SetManager and saved, so a loaded model keeps its id; the key of
		/// ModelManager.GetModel.
		/// </summary>
		[JsonProperty]
		public int ModelId { get; private set; }

		[JsonIgnore]
		public IModelLogger Debug
		{
			get { return Manager != null ? Manager.Debug : consoleLogger; }
		}

		public virtual void SetManager(ModelManager manager)
		{
			Manager = manager;
			if (manager != null)
			{
				ModelId = manager.AddModel(this);
			}
			List<IModelNode> parts = GetModelObjects();
			for (int i = 0; i < parts.Count; i++)
			{
				parts[i].SetManager(manager);
			}
		}

		public virtual void Initialize()
		{
		}

		public virtual bool IsValid()
		{
			return true;
		}

		public virtual void Start()
		{
			UpdateModelObjects();
			for (int i = 0; i < modelObjects.Count; i++)
			{
				modelObjects[i].Start();
			}
			started = true;
		}

		public virtual void Tick(long deltaTime)
		{
			if (modelObjects == null)
			{
				UpdateModelObjects();
			}
			for (int i = 0; i < modelObjects.Count; i++)
			{
				modelObjects[i].Tick(deltaTime);
			}
		}

		public void NotifyChange(string changed, object args = null)
		{
			ModelChangeEventHandler handler = Changed;
			if (handler != null)
			{
				handler(this, changed, args);
			}
		}

		/// <summary>
		/// Collects the owned parts again, after one was attached or replaced.
		/// </summary>
		protected void UpdateModelObjects()
		{
			modelObjects = GetModelObjects();
		}

		List<IModelNode> GetModelObjects()
		{
			PropertyInfo[] properties;
			lock (partProperties)
			{
				Type type = GetType();
				if (!partProperties.TryGetValue(type, out properties))
				{
					List<PropertyInfo> found = new List<PropertyInfo>();
					foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
					{
						if (typeof(IModelNode).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0
							&& p.GetSetMethod(true) != null && !Attribute.IsDefined(p, typeof(JsonIgnoreAttribute), true))
						{
							found.Add(p);
						}
					}
					properties = found.ToArray();
					partProperties[type] = properties;
				}
			}
			List<IModelNode> parts = new List<IModelNode>(properties.Length);
			for (int i = 0; i < properties.Length; i++)
			{
				IModelNode part = properties[i].GetValue(this, null) as IModelNode;
				if (part != null)
				{
					parts.Add(part);
				}
			}
			return parts;
		}
	}
}
