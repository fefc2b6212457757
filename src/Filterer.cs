/*
 * Holds the filter value for a collection view. Setting FilterValue refreshes the view, so a
 * filter predicate that reads this value runs again. CreateBinding binds a control two-way to it
 * with a 200 ms delay, so the refresh waits for a short pause in typing.
 */
using System.ComponentModel;
using System.Windows.Data;

namespace RpgMakerSaveEdit
{
	internal class Filterer<T>
	{
		private readonly ICollectionView collectionView;
		private T filterValue;

		public Filterer(ICollectionView collectionView, T initialValue)
		{
			this.collectionView = collectionView;
			this.filterValue = initialValue;
		}

		public T FilterValue
		{
			get
			{
				return this.filterValue;
			}

			set
			{
				this.filterValue = value;
				this.collectionView.Refresh();
			}
		}

		public Binding CreateBinding()
		{
			return new Binding(nameof(this.FilterValue))
			{
				Delay = 200,
				Mode = BindingMode.TwoWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				Source = this,
			};
		}
	}
}
