/*
 * Wraps a List<T> as Models, the one member JSON saves, since Count is ignored. Each lifecycle
 * step goes to every item in index order. Add and Remove only change the list. An item added later
 * gets the manager and lifecycle steps only from a later call.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BaseModel
{
	/// <summary>
	/// A list of models, saved as its Models list, that hands the lifecycle on to every item.
	/// </summary>
	[JsonObject]
	public class ModelList<T> : IModelNode, IEnumerable<T> where T : ModelObject
	{
		public ModelList()
		{
			Models = new List<T>();
		}

		public List<T> Models { get; set; }

		public T this[int index]
		{
			get { return Models[index]; }
			set { Models[index] = value; }
		}

		[JsonIgnore]
		public int Count
		{
			get { return Models.Count; }
		}

		public void Add(T model)
		{
			Models.Add(model);
		}

		public bool Remove(T model)
		{
			return Models.Remove(model);
		}

		public void RemoveAt(int index)
		{
			Models.RemoveAt(index);
		}

		public int IndexOf(T model)
		{
			return Models.IndexOf(model);
		}

		public void Clear()
		{
			Models.Clear();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return Models.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return Models.GetEnumerator();
		}

		public void SetManager(ModelManager manager)
		{
			for (int i = 0; i < Models.Count; i++)
			{
				Models[i].SetManager(manager);
			}
		}

		/// <summary>
		/// Initialize is not part of IModelNode. A ModelObject hands SetManager, Start and Tick to
		/// a list it owns, but not Initialize, so the owner must call this itself.
		/// </summary>
		public void Initialize()
		{
			for (int i = 0; i < Models.Count; i++)
			{
				Models[i].Initialize();
			}
		}

		public void Start()
		{
			for (int i = 0; i < Models.Count; i++)
			{
				Models[i].Start();
			}
		}

		/// <summary>
		/// Counts are re-read each pass. An item added during a Tick is ticked in that same pass if
		/// it lands past the current index.
		/// </summary>
		public void Tick(long deltaTime)
		{
			for (int i = 0; i < Models.Count; i++)
			{
				Models[i].Tick(deltaTime);
			}
		}
	}
}
