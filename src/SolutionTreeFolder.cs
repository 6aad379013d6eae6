/*
 * Groups digital resources and digital objects under a labelled folder node in the solution tree;
 * Solution.GetChildren builds these folders and returns ChildItemList as their children.
 */
using System;
using System.Collections.Generic;

namespace AVIndexer
{
    public class SolutionTreeFolder
    {
        #region Private fields
        String _text;
        System.Drawing.Image _icon = Properties.Resources.Folder;
        List<Object> _itemList = new List<Object>();
        #endregion

        #region Public properties
        public String Text
        {
            get { return _text; }
            set { _text = value; }
        }
        public System.Drawing.Image Icon
        {
            get { return _icon; }
        }
        /// <summary>
        /// Returns the live list rather than a copy, so adding to it changes what the folder holds.
        /// </summary>
        public List<Object> ChildItemList
        {
            get { return _itemList; }
        }
        #endregion
        #region Construction
        public SolutionTreeFolder(String text)
        {
            _text = text;
        }
        #endregion
        /// <summary>
        /// Both Add overloads append in call order, which sets the order of the folder's children.
        /// </summary>
        public void Add(DigitalResource digitalResource)
        {
            _itemList.Add(digitalResource);
        }
        public void Add(DigitalObject digitalObject)
        {
            _itemList.Add(digitalObject);
        }
    }
}
