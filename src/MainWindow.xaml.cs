/*
 * Builds the editor for one save file. The constructor loads a SavedGame through the factory and
 * adds a Party tab and an Items tab; the Switches and Variables tabs are added later from the
 * menu. Each tab is a DockPanel with a filter textbox on top and a grid or checkbox list below,
 * both working on the same collection view. Every grid is tracked so pending cell edits can be
 * committed before the game is saved on close. Closing through Exit skips the save.
 */
using RpgMakerSaveEdit.Editing;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace RpgMakerSaveEdit
{
	[ExcludeFromCodeCoverage]
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Defaults to true, so closing the window in any way other than Exit writes the file.
		/// </summary>
		private bool SaveOnClose
		{
			get; set;
		} = true;
		
		private SavedGame SavedGame
		{
			get;
		}

		/// <summary>
		/// Every DataGrid that is created, kept so OnClosing can commit edits that are still open.
		/// </summary>
		private List<DataGrid> Grids { get; } = new List<DataGrid>();

		// ReSharper disable once SuggestBaseTypeForParameter
		public MainWindow(IFile file)
		{
			InitializeComponent();
			Title = file.Name;
			SavedGame = SavedGameFactory.Create(file);
			CreatePartyTab();
			CreateItemTabs();
			// Switches and variables can be opened later only for save kinds that support them.
			EditVariablesMenuItem.IsEnabled = SavedGame.CanEditVariables;
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);

			if (!this.SaveOnClose)
			{
				return;
			}

			// Commits each grid's open edit first, so a value typed but not yet committed reaches
			// the game data before Save writes it.
			this.Grids.ForEach(dataGrid => dataGrid.ForceCommitEdit());
			this.SavedGame?.Save();
		}

		private void OnExit(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			this.SaveOnClose = false;
			this.Close();
		}

		private void OnSaveAndExit(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			this.SaveOnClose = true;
			this.Close();
		}

		private void OnEditSwitchesChecked(object sender, RoutedEventArgs e)
		{
			try
			{
				// New tabs are appended, so the old count is the index of the first new tab
				// (Switches), which is then selected. Disabling the menu item keeps the tabs from
				// being added twice.
				var previousTabCount = Tabs.Items.Count;
				CreateVariablesTabs();
				EditVariablesMenuItem.IsEnabled = false;
				Tabs.SelectedIndex = previousTabCount;
			}
			catch (Exception exception)
			{
                ErrorLog.Write(exception);
            }
		}

		private void CreatePartyTab()
		{
			bool FilterParty(object item, string filterText)
			{
				// A party row matches when the filter text appears in either its group name or its
				// own name; empty filter text matches every row.
				return item is IGameValue<int> gameItem
					&& (gameItem.Group.Name.ContainsCaseInsensitive(filterText) 
						|| gameItem.Name.ContainsCaseInsensitive(filterText));
			}

			var party = SavedGame.GetParty();

			var view = CollectionViewSource.GetDefaultView(party);
			var tabDock = CreateTab("Party");
			CreateFilterTextbox(FilterParty, tabDock, view);
			CreateGrid(true, tabDock, view);
		}

		private void CreateItemTabs()
		{
			bool FilterOnItemName(object item, string filterText)
			{
				return item is IGameValue<int> gameValue && gameValue.Name.ContainsCaseInsensitive(filterText);
			}

			var tab = CreateTab("Items");
			var errors = new List<string>();
			// GetItems reports problems into this list instead of throwing. They are shown as a
			// label above the grid, and the grid is left out when no items were read.
			var data = SavedGame.GetItems(errors);
			if (errors.Count > 0)
			{
				CreateErrorMessage(tab, string.Join("\r\n", errors));
			}
			if (data.Count > 0)
			{
				var view = CollectionViewSource.GetDefaultView(data);
				CreateFilterTextbox(FilterOnItemName, tab, view);
				CreateGrid(true, tab, view);
			}
		}

		private void CreateVariablesTabs()
		{
			bool FilterSwitch(object item, string filterText)
			{
				return item is IGameValue<bool> gameSwitch && gameSwitch.Name.ContainsCaseInsensitive(filterText);
			}

			bool FilterVariable(object item, string filterText)
			{
				return item is IGameValue<int> gameVariable && gameVariable.Name.ContainsCaseInsensitive(filterText);
			}

			var gameVariables = SavedGame.GetVariables();

			var switchView = CollectionViewSource.GetDefaultView(gameVariables.Switches);
			var variableView = CollectionViewSource.GetDefaultView(gameVariables.Variables);

			var switchTab = CreateTab("Switches");
			CreateFilterTextbox(FilterSwitch, switchTab, switchView);
			CreateCheckboxList(switchTab, switchView);

			var variableTab = CreateTab("Variables");
			CreateFilterTextbox(FilterVariable, variableTab, variableView);
			CreateGrid(false, variableTab, variableView);
		}

		private DockPanel CreateTab(string header)
		{
			var tab = new TabItem
			{
				Header = header
			};
			Tabs.Items.Add(tab);
			var tabDock = new DockPanel();
			tab.Content = tabDock;
			return tabDock;
		}

		private void CreateFilterTextbox(Func<object, string, bool> filter, DockPanel tabDock, ICollectionView dataView)
		{
			var textGrid = new Grid();
			DockPanel.SetDock(textGrid, Dock.Top);
			tabDock.Children.Add(textGrid);

			var textBox = new TextBox();
			textGrid.Children.Add(textBox);

			// The placeholder is collapsed by default, and a trigger makes it visible only while
			// the textbox text is empty. Hit testing is off so clicks reach the textbox
			// underneath.
			var placeholderText = new TextBlock
			{
				Margin = new Thickness(2, 0, 0, 0),
				FontStyle = FontStyles.Italic,
				IsHitTestVisible = false,
				Text = "Filter...",
				Foreground = Brushes.DarkGray,
				Style = new Style
				{
					Setters = { new Setter(VisibilityProperty, Visibility.Collapsed) },
					Triggers =
					{
						new DataTrigger
						{
							Binding = new Binding("Text") { Source = textBox },
							Value = "",
							Setters = { new Setter(VisibilityProperty, Visibility.Visible) },
						},
					},
				},
			};
			textGrid.Children.Add(placeholderText);

			// Starts with an empty filter, which matches every row. The view's predicate reads
			// FilterValue each time it runs; the textbox writes that value through the delayed
			// binding, whose setter refreshes the view.
			var filterer = new Filterer<string>(dataView, "");

			// ReSharper disable once PossibleNullReferenceException
			dataView.Filter = o => filter(o, filterer.FilterValue);

			textBox.SetBinding(TextBox.TextProperty, filterer.CreateBinding());
		}

		private void CreateGrid(bool groupData, DockPanel parent, ICollectionView dataView)
		{
			var grid = new DataGrid
			{
				HeadersVisibility = DataGridHeadersVisibility.None,
				GridLinesVisibility = DataGridGridLinesVisibility.None,
				AutoGenerateColumns = false,
				Background = Brushes.White
			};
			DockPanel.SetDock(grid, Dock.Bottom);
			ScrollViewer.SetCanContentScroll(grid, false);

			// Name is read-only, while Value is two-way so an edited cell writes back into the
			// game value.
			grid.Columns.Add(new DataGridTextColumn { Binding = new Binding("Name") { Mode = BindingMode.OneWay } });
			grid.Columns.Add(new DataGridTextColumn { Binding = new Binding("Value") { Mode = BindingMode.TwoWay } });

			if (groupData)
			{
				GroupData(dataView, grid);
			}

			grid.ItemsSource = dataView;

			parent.Children.Add(grid);

			this.Grids.Add(grid);
		}

		private void GroupData(ICollectionView data, ItemsControl itemsControl)
		{
			// Rows are grouped by their Group property and styled with the CommonGroupStyle
			// resource; FindResource throws if that resource can't be found.
			data.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
			var groupStyle = new GroupStyle
			{
				ContainerStyle = (Style) this.FindResource("CommonGroupStyle"),
			};
			itemsControl.GroupStyle.Add(groupStyle);
		}

		private void CreateCheckboxList(DockPanel parent, ICollectionView dataView)
		{
			var listBox = new ListBox();
			ScrollViewer.SetCanContentScroll(listBox, false);
			// Each switch becomes a checkbox labelled with its Name and checked by its Value. The
			// list box is not added to Grids, so OnClosing commits nothing for it.
			var checkBox = new FrameworkElementFactory(typeof(CheckBox));
			checkBox.SetBinding(ContentProperty, new Binding("Name"));
			checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("Value"));
			listBox.ItemTemplate = new DataTemplate
			{
				VisualTree = checkBox
			};
			listBox.ItemsSource = dataView;
			parent.Children.Add(listBox);
		}

		private void CreateErrorMessage(DockPanel parent, string errorMessage)
		{
			var label = new Label { Content = errorMessage };
			DockPanel.SetDock(label, Dock.Top);
			parent.Children.Add(label);
		}
	}
}
