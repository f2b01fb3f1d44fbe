/*
 * Keeps the gallery's selection as a map keyed by database id and node type. Each change is pushed
 * to every matching listed patient and to every still-alive registered node. Toggling and
 * select-all both go through the private Select step, then raise notices for IsAnySelection and
 * AllSelected, whose values are computed from the map on each read. Registered nodes are held
 * weakly, and a node registered later reads its IsSelected from the map at that moment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using VM.NewViewModel;

namespace VM
{
  /// <summary>
  /// The kinds of the gallery's nodes; the default names none.
  /// </summary>
  public enum NodeType
  {
    None,
    Patient,
    Plan,
    Series,
    Dose,
    StructureSet,
    RTImage,
    AllData,
  }

  /// <summary>
  /// A gallery item that shows whether it is selected.
  /// </summary>
  public interface ISelectable
  {
    long DbID { get; }

    NodeType NodeType { get; }

    long PatientID { get; }

    bool IsSelected { get; set; }
  }

  /// <summary>
  /// Names a selected object.
  /// </summary>
  public class SelectionItem
  {
    public SelectionItem(long _db_id, NodeType _type, long _patient_id)
    {
      DbID = _db_id;
      NodeType = _type;
      PatientID = _patient_id;
    }

    public long DbID { get; }

    public NodeType NodeType { get; }

    public long PatientID { get; }
  }

  public interface ISelectionManager : INotifyPropertyChanged
  {
    /// <summary>
    /// True when every listed patient is selected, false when nothing is, null otherwise.
    /// </summary>
    bool? AllSelected { get; }

    bool IsAnySelection { get; }

    IEnumerable<SelectionItem> SelectedItems { get; }

    void SelectionToggle(object _item);

    void SelectAll(bool _select, IEnumerable<ISelectable> _items);

    /// <summary>
    /// A shown node, kept told of its selection.
    /// </summary>
    void Register(NodeVM _node);
  }

  public class SelectionManager : ViewModelBase, ISelectionManager
  {
    private readonly IEnumerable<ISelectable> mPatients;
    /// <summary>
    /// Keyed by id and type because a patient and its all-data node share a DbID; a second item
    /// with the same key replaces the stored one.
    /// </summary>
    private readonly Dictionary<(long, NodeType), SelectionItem> mSelected = new Dictionary<(long, NodeType), SelectionItem>();
    private readonly List<WeakReference<NodeVM>> mShown = new List<WeakReference<NodeVM>>();

    /// <param name="_patients">every listed patient</param>
    public SelectionManager(IEnumerable<ISelectable> _patients)
    {
      mPatients = _patients;
    }

    public bool? AllSelected
    {
      get
      {
        if (mSelected.Count == 0)
        {
          return false;
        }

        // With a non-empty map, true needs at least one listed patient and every patient's key
        // present; for example two of three patients selected, or only children selected, gives
        // null.
        return mPatients.Any() && mPatients.All(p => mSelected.ContainsKey((p.DbID, p.NodeType))) ? true : (bool?)null;
      }
    }

    public bool IsAnySelection
    {
      get { return mSelected.Count > 0; }
    }

    public IEnumerable<SelectionItem> SelectedItems
    {
      // Returns a copy, so callers can enumerate it while the selection changes.
      get { return mSelected.Values.ToList(); }
    }

    public void SelectionToggle(object _item)
    {
      // Accepts a SelectionItem or an ISelectable; anything else changes nothing and raises no
      // notice.
      SelectionItem item = _item as SelectionItem;
      if (_item is ISelectable selectable)
      {
        item = new SelectionItem(selectable.DbID, selectable.NodeType, selectable.PatientID);
      }

      if (item != null)
      {
        // Toggles by key: an absent key is added, a present one removed.
        Select(item, !mSelected.ContainsKey((item.DbID, item.NodeType)));
        Changed();
      }
    }

    /// <summary>
    /// Selecting adds the items; deselecting clears the whole selection.
    /// </summary>
    public void SelectAll(bool _select, IEnumerable<ISelectable> _items)
    {
      if (!_select)
      {
        // Deselecting empties the whole map first, clearing the flags of every selected node; the
        // loop below then sets the given items to false again.
        foreach (SelectionItem item in mSelected.Values.ToList())
        {
          Select(item, false);
        }
      }

      // A null item list counts as empty.
      foreach (ISelectable selectable in _items ?? Enumerable.Empty<ISelectable>())
      {
        Select(new SelectionItem(selectable.DbID, selectable.NodeType, selectable.PatientID), _select);
      }

      Changed();
    }

    public void Register(NodeVM _node)
    {
      // Nodes are built on the pages' worker threads.
      lock (mShown)
      {
        // Drops references to collected nodes before adding the new one, so the list does not grow
        // with dead entries.
        mShown.RemoveAll(reference => !reference.TryGetTarget(out _));
        mShown.Add(new WeakReference<NodeVM>(_node));
        // A node shown after a change starts with the current state of its key.
        _node.IsSelected = mSelected.ContainsKey((_node.DbID, _node.NodeType));
      }
    }

    private void Select(SelectionItem _item, bool _select)
    {
      if (_select)
      {
        mSelected[(_item.DbID, _item.NodeType)] = _item;
      }
      else
      {
        mSelected.Remove((_item.DbID, _item.NodeType));
      }

      // Listed patients are matched by the full key too, so selecting a plan leaves patient flags
      // untouched.
      foreach (ISelectable patient in mPatients.Where(p => p.DbID == _item.DbID && p.NodeType == _item.NodeType))
      {
        patient.IsSelected = _select;
      }
      lock (mShown)
      {
        foreach (WeakReference<NodeVM> reference in mShown)
        {
          // Collected nodes are skipped here and removed on the next Register.
          if (reference.TryGetTarget(out NodeVM node) && node.DbID == _item.DbID && node.NodeType == _item.NodeType)
          {
            node.IsSelected = _select;
          }
        }
      }
    }

    private void Changed()
    {
      NotifyPropertyChanged(nameof(IsAnySelection));
      NotifyPropertyChanged(nameof(AllSelected));
    }
  }
}
