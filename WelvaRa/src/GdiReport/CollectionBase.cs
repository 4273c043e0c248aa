namespace WelvaRa.GdiReport
{
	using System.Collections;

	/// <summary>
	/// Base of the typed collections: System.Collections.CollectionBase with its list members open
	/// to them.
	/// </summary>
	public abstract class CollectionBase : System.Collections.CollectionBase
	{
		protected object this[int index]
		{
			get { return List[index]; }
			set { List[index] = value; }
		}

		protected int Add(object x)
		{
			return List.Add(x);
		}

		protected int IndexOf(object x)
		{
			return List.IndexOf(x);
		}

		protected void Insert(int index, object x)
		{
			List.Insert(index, x);
		}

		protected void Remove(object x)
		{
			List.Remove(x);
		}
	}

	/// <summary>
	/// Walks a CollectionBase in order; the typed enumerators only cast its Current.
	/// </summary>
	public class EnumeratorBase : IEnumerator
	{
		private IEnumerator baseEnumerator;

		public EnumeratorBase(CollectionBase col)
		{
			baseEnumerator = ((IEnumerable)col).GetEnumerator();
		}

		public object Current
		{
			get { return baseEnumerator.Current; }
		}

		public bool MoveNext()
		{
			return baseEnumerator.MoveNext();
		}

		public void Reset()
		{
			baseEnumerator.Reset();
		}
	}
}
