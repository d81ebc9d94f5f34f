/*
 * Base class for the tree view models. It raises property-change events, taking the property name
 * from a lambda expression, and it keeps selection, expansion, an optional parent and an optional
 * children collection. Lazy loading relies on the shared DummyChild placeholder: expanding a node
 * whose only child is the placeholder removes it and calls LoadChildren, which subclasses override
 * to fill the node.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;

namespace BelneLia.SLM.SLMCommute.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        private readonly ObservableCollection<ViewModelBase> _children;
        private readonly ViewModelBase _parent;

        private bool _isSelected;
        private bool _isExpanded;

        /// <summary>
        /// One shared instance for all nodes; HasDummyChild finds it by reference.
        /// </summary>
        protected static readonly ViewModelBase DummyChild = new ViewModelBase();

        // constructor for root view model, while the following is for childern
        protected ViewModelBase()
        {
        }

        /// <summary>
        /// Children is created only in this constructor; nodes built with the parameterless one
        /// have a null Children collection.
        /// </summary>
        protected ViewModelBase(ViewModelBase parent, bool lazyLoadChildren)
        {
            _parent = parent;
            _children = new ObservableCollection<ViewModelBase>();

            if (lazyLoadChildren)
                _children.Add(DummyChild);
        }

        public ObservableCollection<ViewModelBase> Children
        {
            get { return _children; }
        }

        public bool HasDummyChild
        {
            // True only when the single child is the placeholder, which means the node has not
            // loaded yet.
            get { return Children != null && Children.Count == 1 && Children[0] == ViewModelBase.DummyChild; }
        }

        #region UIProperties

        public event PropertyChangedEventHandler PropertyChanged;

        public static string GetPropertyName<T> (Expression<Func<T>> e) 
        { 
            // Expects a plain member access such as () => Name; any other lambda body makes the
            // cast throw InvalidCastException.
            return ((MemberExpression)e.Body).Member.Name;
        }

        protected virtual void RaisePropertyChanged<T> (
        Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(GetPropertyName<T>(propertyExpression));
        }

        protected void RaisePropertyChanged(String propertyName)
        {
            // Copying the event to a local makes the null check and the call use the same
            // delegate.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
        #endregion

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected"); 
                }
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    RaisePropertyChanged("IsExpanded");
                }

                // Expand all the way up to the root.
                if (_isExpanded && _parent != null)
                {
                    // Setting the parent's IsExpanded repeats this logic at each level, so one
                    // expansion can trigger lazy loads all the way up.
                    _parent.IsExpanded = true;
                }

                // Lazy load the child items, if necessary.
                if (HasDummyChild)
                {
                    // The placeholder is removed before LoadChildren, so if the load sets
                    // IsExpanded again before adding the placeholder back, as ServerViewModel
                    // does, the setter sees no placeholder and does not load twice. Adding
                    // DummyChild back afterwards makes the next expansion load again.
                    Children.Remove(DummyChild);
                    LoadChildren();
                }
            }
        }

        /// <summary>
        /// Does nothing by default, so a node without an override just ends up empty after its
        /// first expansion.
        /// </summary>
        protected virtual void LoadChildren()
        {
        }
        
        public ViewModelBase Parent
        {
            get { return _parent; }
        }
    }
}
