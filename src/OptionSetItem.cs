/*
 * Presents whether one string belongs to an OptionSet as a bool Value. Setting it adds or removes
 * the string, and the set raises this item's Changed when it does.
 */
using System;

namespace ACPlus
{
    public sealed class OptionSetItem : Option
    {
        OptionSet _parent;
        string _item;

        internal OptionSetItem(string item, OptionSet parent)
        {
            _item = item;
            _parent = parent;
        }

        public bool Value
        {
            get
            {
                return _parent.Contains(_item);   
            }
            set
            {
                // Setting the current state returns early, so the set's Add and Remove never throw
                // from here.
                if (_parent.Contains(_item) == value)
                {
                    return;
                }

                if (value)
                {
                    _parent.Add(_item);
                }
                else
                {
                    _parent.Remove(_item);
                }
            }
        }

        public override string Description
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }
    }
}
