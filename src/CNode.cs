/*
 * Wraps one native GenICam node handle so that a property grid can show it and code can read or
 * write it. The constructor reads the node's fixed metadata once through the wrapper's J_Node_
 * calls and keeps it in private fields. Access mode, visibility, limits and the value are fetched
 * live on every property read. Value picks a typed read or write by NodeType, checks IsReadable or
 * IsWritable first, and falls back to _CachedValue, which only the Value setter fills. Enumeration
 * entries become nested IEnumValue snapshots, and selector nodes build child CNode objects, so
 * construction can recurse.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;

namespace VeldaRio
{
    /// <summary>
    /// Holds a node handle together with metadata read at construction. Every live property passes
    /// _NodeHandle back to the native calls, so an instance is only usable while that handle stays
    /// valid. NodeType, read once in the constructor, chooses the code path in nearly every
    /// property below.
    /// </summary>
    public class CNode
    {
        #region Node component handling
        #region property implementations
        /// <summary>
        /// GenICam node name
        /// </summary>
        [Category("Names and Description")]
        [DisplayName("Name"), Description("GenICam node name")]
        public String Name { get { return _Name; } }

        /// <summary>
        /// User friendly display name for the node.
        /// </summary>
        [Category("Names and Description")]
        [DisplayName("Display name"), Description("User friendly name for the node. If no DisplayName is not found in the XML-file the DisplayName will contain the Name value instead")]
        public String DisplayName { get { return _DisplayName; } }

        /// <summary>
        /// Short description
        /// </summary>
        [Category("Names and Description")]
        [DisplayName("Tooltip"), Description("Short description of the node. If no Tooltip is not found in the XML-file the Tooltip will contain the DisplayName value instead")]
        public String ToolTip { get { return _ToolTip; } }

        /// <summary>
        /// Full description of the node
        /// </summary>
        [Category("Names and Description")]
        [DisplayName("Description"), Description("Full description of the node. If no Description is not found in the XML-file the Description will contain the Tooltip value instead")]
        public String Description { get { return _Description; } }

        /// <summary>
        /// GenICam name space
        /// </summary>
        [Category("GenICam")]
        [DisplayName("Name space"), Description("GenICam name space")]
        public Elvimex_FactoryWrapper.EConfNameSpace NameSpace { get { return _NameSpace; } }

        /// <summary>
        /// Representation
        /// </summary>
        [Category("GenICam")]
        [DisplayName("Representation"), Description("Representation")]
        public Elvimex_FactoryWrapper.EConfRepresentation Representation { get { return _Representation; } }

        /// <summary>
        /// Display Notation
        /// </summary>
        [Category("GenICam")]
        [DisplayName("Display Notation"), Description("Display Notation")]
        public Elvimex_FactoryWrapper.EDisplayNotation DisplayNotation
        {
            // The setter changes only the local copy; nothing is written back to the node. The
            // constructor fills this field only for IFloat and ISwissKnife nodes, so other types
            // keep _UndefinedEDisplayNotation unless a caller assigns it.
            get { return _DisplayNotation; }
            set { _DisplayNotation = value; }
        }

        /// <summary>
        /// Display Precision
        /// </summary>
        [Category("GenICam")]
        [DisplayName("Display Precision"), Description("Display Precision")]
        public Int64 DisplayPrecision
        {
            // Local value only, like DisplayNotation. It starts at 4 and is overwritten from the
            // node only for IFloat and ISwissKnife node types. Assigning it has no effect on the
            // device.
            get { return _DisplayPrecision; }
            set { _DisplayPrecision = value; }
        }

        /// <summary>
        /// Empty string unless the node reports a non-empty unit. When it does, the constructor
        /// also appends the unit in parentheses to DisplayName.
        /// </summary>
        [Category("GenICam")]
        [DisplayName("Unit"), Description("Unit")]
        public String Unit { get { return _Unit; } }

        /// <summary>
        /// Empty string unless the node reports non-empty documentation text; it is read once by
        /// the constructor.
        /// </summary>
        [Category("GenICam")]
        [DisplayName("Documentation URL"), Description("Documentation URL for the node")]
        public String DocuURL { get { return _DocuURL; } }

        /// <summary>
        /// Set once in the constructor from a zero or nonzero flag. It does not follow later
        /// changes on the node.
        /// </summary>
        [Category("Caching")]
        [DisplayName("Cachable?"), Description("Is the node cachable or do we need to read it back once in a while")]
        public Boolean IsCachable { get { return _IsCachable; } }

        /// <summary>
        /// Read once in the constructor. The field starts at _UndefinedCachingMode, and that is
        /// what a zero-handle instance reports.
        /// </summary>
        [Category("Caching")]
        [DisplayName("Caching mode"), Description("GenICam caching mode")]
        public Elvimex_FactoryWrapper.EConfCachingMode CachingMode { get { return _CachingMode; } }

        /// <summary>
        /// Read once in the constructor and reported as the node gives it. It stays zero for a
        /// zero-handle instance.
        /// </summary>
        [Category("Caching")]
        [DisplayName("Polling time (ms)"), Description("Recommended polling time (in milliseconds)")]
        public Int64 PollingTime { get { return _PollingTime; } }

        /// <summary>
        /// Starts as an empty string and is then replaced by whatever text the constructor's event
        /// ID read leaves in its buffer.
        /// </summary>
        [Category("GenICam")]
        [DisplayName("Event ID"), Description("Event ID string")]
        public String EventID { get { return _EventID; } }

        /// <summary>
        /// True when the constructor's streamable flag read returned any nonzero value, false for
        /// zero.
        /// </summary>
        [Category("GenICam")]
        [DisplayName("Streamable?"), Description("Is the node streamable")]
        public Boolean IsStreamable { get { return _IsStreamable; } }

        /// <summary>
        /// True when the constructor's deprecated flag read returned any nonzero value, false for
        /// zero.
        /// </summary>
        [Category("GenICam")]
        [DisplayName("Deprecated?"), Description("Is the node Deprecated")]
        public Boolean IsDeprecated { get { return _IsDeprecated; } }


        /// <summary>
        /// True only when the constructor saw a nonzero selector flag. It stays false for a
        /// zero-handle instance or when the name lookup failed.
        /// </summary>
        [Category("GenICam")]
        [DisplayName("Selector?"), Description("Is the node a Selector Node?")]
        public Boolean IsSelector { get { return _IsSelector; } }
        /// <summary>
        /// Filled only for selector nodes, with one child CNode per selected feature other than
        /// this node itself. The list instance is returned directly, so callers share it and can
        /// change its contents. ReadOnly(true) only affects the property grid.
        /// </summary>
        [Category("GenICam")]
        [DisplayName("Selected nodes"), Description("Selected nodes (only if this is a Selector Node)"), ReadOnly(true)]
        public List<CNode> SelectedNodes { get { return _SelectedNodes; } }
        /// <summary>
        /// Names only, not CNode objects, of the nodes that list this node as selected. It is empty
        /// when none are reported or when every name lookup fails.
        /// </summary>
        [Category("GenICam")]
        [DisplayName("Names of all Selecting nodes"), Description("Names of all Selecting nodes (only if other nodes are selectors for this node)"), ReadOnly(true)]
        public List<string> SelectingNodeNames { get { return _SelectingNodeNames; } }

        /// <summary>
        /// Filled by the constructor's alias lookup, which runs for every node type once the name
        /// has been read.
        /// </summary>
        [Category("GenICam")]
        [DisplayName("Alias node handle"), Description("Is there another node that displays the same feature in a different way")]
        public IntPtr AliasNodeHandle { get { return _AliasNodeHandle; } }
        /// <summary>
        /// Looked up only for IInteger nodes. Every other type keeps IntPtr.Zero.
        /// </summary>
        [Category("GenICam")]
        [DisplayName("Float Alias node handle"), Description("Is there an IFloat node that displays the same feature as this IInteger node")]
        public IntPtr FloatAliasNodeHandle { get { return _FloatAliasNodeHandle; } }
        /// <summary>
        /// Looked up only for IFloat nodes. Every other type keeps IntPtr.Zero.
        /// </summary>
        [Category("GenICam")]
        [DisplayName("Integer Alias node handle"), Description("Is there an IInteger node that displays the same feature as this IFloat node")]
        public IntPtr IntegerAliasNodeHandle { get { return _IntegerAliasNodeHandle; } }
        /// <summary>
        /// Looked up only for IFloat nodes, together with the integer alias. Every other type keeps
        /// IntPtr.Zero.
        /// </summary>
        [Category("GenICam")]
        [DisplayName("Enumeration Alias node handle"), Description("Is there an IEnumeration node that displays the same feature as this IFloat node")]
        public IntPtr EnumAliasNodeHandle { get { return _EnumAliasNodeHandle; } }

        /// <summary>
        /// Read once in the constructor. It stays UnknowNodeType when the handle was zero or the
        /// initial name lookup failed.
        /// </summary>
        [Category("GenICam")]
        [DisplayName("Node type"), Description("GenICam node type")]
        public Elvimex_FactoryWrapper.EConfNodeType NodeType { get { return _NodeType; } }


        /// <summary>
        /// If the node is of type IEnumeration, then the EnumValues array will contain the different
        /// enumeration values defined for the node
        /// </summary>
        [Category("Value and limits")]
        [DisplayName("Enumeration values"), Description("If the node is of type IEnumeration, then the EnumValues array will contain the different enumeration values defined for the node")]
		public IEnumValue[] EnumValues
		{
			// Rebuilds the entry array from the node on every read and replaces _EnumValues. Each
			// entry's access mode therefore reflects the node's current state rather than the
			// values captured at construction. Any node type other than IEnumeration gets null.
			get
			{
				if(NodeType == Elvimex_FactoryWrapper.EConfNodeType.IEnumeration)
				{
					// One 1000-character buffer is reused for every name, display name and
					// description read in the loop below.
					StringBuilder SB = new StringBuilder(1000);
					UInt32 SizeOf_SB = (UInt32)SB.Capacity;
					UInt32 NumberOfEnumEntries = 0;
					Elvimex_FactoryWrapper.J_Node_GetNumOfEnumEntries(_NodeHandle, ref NumberOfEnumEntries);
					// With zero entries the array is not replaced. The existing _EnumValues is
					// returned unchanged, and it is null if no earlier read found any entries.
					if(NumberOfEnumEntries > 0)
					{
						_EnumValues = new IEnumValue[NumberOfEnumEntries];

						// Entries are stored in the node's own index order. The same index is used
						// in _EnumValues, so position 0 is the node's first entry.
						for(uint EnumIndex=0; EnumIndex < NumberOfEnumEntries; EnumIndex++)
						{
							IntPtr EnumNodeHandle;
							Elvimex_FactoryWrapper.J_Node_GetEnumEntryByIndex(_NodeHandle, EnumIndex, out EnumNodeHandle);

							Elvimex_FactoryWrapper.EConfAccessMode EnumEntryAccessMode= Elvimex_FactoryWrapper.EConfAccessMode._UndefinedAccesMode;
							// Each entry's access mode is read from the entry handle. It stays
							// _UndefinedAccesMode if the call does not write it, which makes the
							// entry neither readable nor writable.
							Elvimex_FactoryWrapper.J_Node_GetAccessMode(EnumNodeHandle, ref EnumEntryAccessMode);

							String EnumEntryName;
							String EnumEntryDisplayName;
							String EnumEntryDescription;
							Int64 EnumEntryValue = 0;
		
							// The size is reset before every call because it is passed by ref and
							// the call can overwrite it with the length it used.
							SizeOf_SB = (UInt32)SB.Capacity;
							Elvimex_FactoryWrapper.J_Node_GetName(EnumNodeHandle, SB, ref SizeOf_SB, 0);
							// Cuts off a prefix made of "EnumEntry_", this node's raw name and one
							// separator character. For a node named Gain with entry
							// EnumEntry_Gain_Low, the cut is 10 + 4 + 1 = 15 characters, leaving
							// Low. _Name is used rather than DisplayName, so the unit suffix does
							// not affect the cut. A shorter entry name makes Substring throw
							// ArgumentOutOfRangeException.
							EnumEntryName = SB.ToString().Substring("EnumEntry_".Length+_Name.Length + 1);

							SizeOf_SB = (UInt32)SB.Capacity;
							Elvimex_FactoryWrapper.J_Node_GetDisplayName(EnumNodeHandle, SB, ref SizeOf_SB);
							EnumEntryDisplayName = SB.ToString();
							if(EnumEntryDisplayName == "") // If no Displayname is found within the XML-File, then use the name instead
							{
								EnumEntryDisplayName = EnumEntryName;
							}

							SizeOf_SB = (UInt32)SB.Capacity;
							Elvimex_FactoryWrapper.J_Node_GetDescription(EnumNodeHandle, SB, ref SizeOf_SB);
							EnumEntryDescription = SB.ToString();
							// The description falls back to the display name, which may itself
							// have fallen back to the stripped name. An entry without either text
							// is therefore described by its short name.
							if(EnumEntryDescription == "") // If no Description is found within the XML-File, then use the Displayname instead
							{
								EnumEntryDescription = EnumEntryDisplayName;
							}

							// This integer is what the Value getter matches against and what the
							// Value setter writes for an enumeration.
							Elvimex_FactoryWrapper.J_Node_GetEnumEntryValue(EnumNodeHandle, ref EnumEntryValue);

							IEnumValue EnumValue = new IEnumValue(EnumEntryName, EnumEntryDisplayName, EnumEntryDescription, EnumEntryValue, EnumEntryAccessMode);
							_EnumValues[EnumIndex] = EnumValue;
						}
					}
					return _EnumValues;
				}
				else
				{
					return null;
				}
			}
		}

        /// <summary>
        /// The 'Tag' is used by the IGenICamInterface as link to the actual node
        /// </summary>
        [Browsable(false)]
        [DisplayName("Tag"), Description("GenICam node Tag")]
        public object Tag
        {
            get { return _Tag; }
            set { _Tag = value; }
        }

        /// <summary>
        /// Searches the entries already held in _EnumValues without reading the node. It tries Name
        /// first and then Description, and returns the first hit. With findExact the comparison is
        /// ordinal and case-sensitive. Otherwise it is a lowercased substring test, so "on" matches
        /// an entry named Continuous if that entry comes before one named On. Returns null for
        /// non-enumeration nodes or when nothing matches.
        /// </summary>
        public IEnumValue FindEnumValue(string enumValueName, bool findExact)
        {
            if (this.NodeType == Elvimex_FactoryWrapper.EConfNodeType.IEnumeration)
            {
                // The name pass runs over all entries before any description is tried, so a match
                // on any name always wins over a description match.
                for (int i = 0; i < _EnumValues.Length; i++)
                {
                    if (findExact)
                    {
                        if (_EnumValues[i].Name.Equals(enumValueName))
                        {
                            return _EnumValues[i];
                        }
                    }
                    else
                    {
                        if (_EnumValues[i].Name.ToLower().Contains(enumValueName.ToLower()))
                        {
                            return _EnumValues[i];
                        }
                    }
                }
                // Description here is the text after the constructor's fallback chain. An entry
                // without a description is therefore matched on its display name, or on its short
                // name if that is empty too.
                for (int i = 0; i < _EnumValues.Length; i++)
                {
                    if (findExact)
                    {
                        if (_EnumValues[i].Description.Equals(enumValueName))
                        {
                            return _EnumValues[i];
                        }
                    }
                    else
                    {
                        if (_EnumValues[i].Description.ToLower().Contains(enumValueName.ToLower()))
                        {
                            return _EnumValues[i];
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The raw handle given to the constructor, or IntPtr.Zero if the constructor returned at
        /// once.
        /// </summary>
        [DisplayName("Node handle"), Description("The handle of this node. This handle can be used for calling the Elvimex_FactoryWrapper.J_Node_xxx() functions")]
        public IntPtr NodeHandle { get { return _NodeHandle; } }
        #endregion

        #region private variables
        private String _Name;
        private String _DisplayName;
        private String _ToolTip;
        private String _Description;
        /// <summary>
        /// Unit, DocuURL and EventID start as empty strings so they are not null even for a zero
        /// handle. The name and description fields have no initializer and stay null in that case.
        /// </summary>
        private String _Unit = "";
        private String _DocuURL = "";
        private Elvimex_FactoryWrapper.EConfNameSpace _NameSpace = Elvimex_FactoryWrapper.EConfNameSpace._UndefinedNameSpace;
        private Elvimex_FactoryWrapper.EConfRepresentation _Representation = Elvimex_FactoryWrapper.EConfRepresentation._UndefinedRepresentation;
        private bool _IsCachable;
        private Elvimex_FactoryWrapper.EConfCachingMode _CachingMode = Elvimex_FactoryWrapper.EConfCachingMode._UndefinedCachingMode;
        private Int64 _PollingTime;
        private String _EventID = "";
        private bool _IsStreamable;
        private Elvimex_FactoryWrapper.EDisplayNotation _DisplayNotation = Elvimex_FactoryWrapper.EDisplayNotation._UndefinedEDisplayNotation;
        /// <summary>
        /// Default precision, kept when the node type is neither IFloat nor ISwissKnife.
        /// </summary>
        private Int64 _DisplayPrecision = 4;
        private bool _IsDeprecated;
        private bool _IsSelector;
        /// <summary>
        /// Both lists exist from the start, so SelectedNodes and SelectingNodeNames never return
        /// null.
        /// </summary>
        List<CNode> _SelectedNodes = new List<CNode>();
        List<String> _SelectingNodeNames = new List<String>();
        private IntPtr _AliasNodeHandle;
        private IntPtr _FloatAliasNodeHandle;
        private IntPtr _IntegerAliasNodeHandle;
        private IntPtr _EnumAliasNodeHandle;
        private Elvimex_FactoryWrapper.EConfNodeType _NodeType = Elvimex_FactoryWrapper.EConfNodeType.UnknowNodeType;
        /// <summary>
        /// Shared by the constructor, which fills it first; the EnumValues getter, which replaces
        /// it; and FindEnumValue, which only reads it.
        /// </summary>
        private IEnumValue[] _EnumValues;
        private IntPtr _NodeHandle;
        private object _Tag;
        /// <summary>
        /// The last object passed to the Value setter, stored before any write is attempted. The
        /// Value getter returns it for node types it cannot currently read, and it is null until
        /// the setter is first used.
        /// </summary>
        private object _CachedValue;
        #endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="nodeHandle"></param>
   		public CNode(IntPtr nodeHandle)
		{
			// A zero handle leaves every field at its initial value: Name null, NodeType
			// UnknowNodeType and empty lists.
			if(IntPtr.Zero == nodeHandle) return;

			_NodeHandle = nodeHandle;

            Elvimex_FactoryWrapper.EFactoryError Err = Elvimex_FactoryWrapper.EFactoryError.Success;
            // A single 1000-character buffer serves every string read in the constructor. Its size
            // variable is reset to the capacity before each call because the call receives it by
            // ref.
            StringBuilder SB = new StringBuilder(1000);
            UInt32 SizeOf_SB = (UInt32)SB.Capacity;

            Err = Elvimex_FactoryWrapper.J_Node_GetName(nodeHandle, SB, ref SizeOf_SB, 0);
			// All further metadata is read only when the name lookup succeeds. Otherwise the
			// object keeps default metadata but still holds the handle, so live properties still
			// query it.
			if(Err == Elvimex_FactoryWrapper.EFactoryError.Success)
			{
				_Name = SB.ToString();
                // Err is reassigned by each call from here on. Only the selector, selecting-node,
                // representation, unit and documentation branches below test it.
                Err = Elvimex_FactoryWrapper.J_Node_GetNameSpace(nodeHandle, ref _NameSpace);

                UInt32 IsCachableValue = 0;
                Err = Elvimex_FactoryWrapper.J_Node_GetIsCachable(nodeHandle, ref IsCachableValue);
                // Any nonzero flag counts as cachable.
                if (IsCachableValue == 0)
                {
                    _IsCachable = false;
                }
                else
                {
                    _IsCachable = true;
                }
                Err = Elvimex_FactoryWrapper.J_Node_GetCachingMode(nodeHandle, ref _CachingMode);
                Err = Elvimex_FactoryWrapper.J_Node_GetPollingTime(nodeHandle, ref _PollingTime);

                SizeOf_SB = (UInt32)SB.Capacity;
                Err = Elvimex_FactoryWrapper.J_Node_GetDisplayName(nodeHandle, SB, ref SizeOf_SB);
                _DisplayName = SB.ToString();
                if (_DisplayName == "") // If no Displayname is found within the XML-File, then use the name instead
                {
                    _DisplayName = _Name;
                }

                SizeOf_SB = (UInt32)SB.Capacity;
                Err = Elvimex_FactoryWrapper.J_Node_GetToolTip(nodeHandle, SB, ref SizeOf_SB);
                _ToolTip = SB.ToString();
                if (_ToolTip == "") // If no Tooltip is found within the XML-File, then use the Displayname instead
                {
                    _ToolTip = _DisplayName;
                }

                SizeOf_SB = (UInt32)SB.Capacity;
                Err = Elvimex_FactoryWrapper.J_Node_GetDescription(nodeHandle, SB, ref SizeOf_SB);
                // The fallback chain ends here. An empty description takes the tooltip, which may
                // itself be the display name or the name, so Description is empty only when all of
                // those are empty. The test reads the Description property, which returns the
                // field just assigned.
                _Description = SB.ToString();
                if (Description == "") // If no Description is found within the XML-File, then use the Tooltip instead
                {
                    _Description = _ToolTip;
                }

                SizeOf_SB = (UInt32)SB.Capacity;
                Err = Elvimex_FactoryWrapper.J_Node_GetEventID(nodeHandle, SB, ref SizeOf_SB);
                _EventID = SB.ToString();

                UInt32 Uint32Tmp = IsCachableValue;

                // One temporary receives the streamable, deprecated and selector flags in turn.
                // Each flag is tested right after its own call, so the order of these three blocks
                // does not matter.
                Err = Elvimex_FactoryWrapper.J_Node_GetIsStreamable(nodeHandle, ref Uint32Tmp);
                if (Uint32Tmp == 0)
                {
                    _IsStreamable = false;
                }
                else
                {
                    _IsStreamable = true;
                }

                Err = Elvimex_FactoryWrapper.J_Node_GetIsDeprecated(nodeHandle, ref Uint32Tmp);
                if (Uint32Tmp == 0)
                {
                    _IsDeprecated = false;
                }
                else
                {
                    _IsDeprecated = true;
                }

                Err = Elvimex_FactoryWrapper.J_Node_GetIsSelector(nodeHandle, ref Uint32Tmp);
                // Only a nonzero selector flag starts the walk over selected features. IsSelector
                // stays false otherwise.
                if (Uint32Tmp != 0)
                 {
                    _IsSelector = true;

                    UInt32 NoOfSelectedFeatures = 0;
                    Err = Elvimex_FactoryWrapper.J_Node_GetNumOfSelectedFeatures(nodeHandle, ref NoOfSelectedFeatures);
                    // Both a successful count and at least one feature are needed. Otherwise
                    // _SelectedNodes stays empty.
                    if ((Err == Elvimex_FactoryWrapper.EFactoryError.Success) && (NoOfSelectedFeatures > 0))
                    {
                        _SelectedNodes.Clear();

                        for (UInt32 FeatureIndex = 0; FeatureIndex < NoOfSelectedFeatures; FeatureIndex++)
                        {
                            IntPtr SelectedFeatureNodeHandle = IntPtr.Zero;
                            Err = Elvimex_FactoryWrapper.J_Node_GetSelectedFeatureByIndex(nodeHandle, FeatureIndex, out SelectedFeatureNodeHandle);
                            // Features whose lookup fails are skipped, and so is this node's own
                            // handle. Building a CNode for itself would run this same selector
                            // walk again without end. Each child is fully constructed here, so a
                            // chain of selectors is read recursively during this constructor.
                            if ((Err == Elvimex_FactoryWrapper.EFactoryError.Success) && (SelectedFeatureNodeHandle != _NodeHandle))
                            {
                                _SelectedNodes.Add(new CNode(SelectedFeatureNodeHandle));
                            }
                        }
                    }
                }

                // Check if other Selector(s) have defined this node as a selected node
                UInt32 NoOfSelectingFeatures = 0;
                // Runs for every node, selector or not. It collects only the names of the
                // selecting nodes rather than building CNode objects, so no recursion happens in
                // this direction.
                Err = Elvimex_FactoryWrapper.J_Node_GetNumOfSelectingFeatures(nodeHandle, ref NoOfSelectingFeatures);
                if ((Err == Elvimex_FactoryWrapper.EFactoryError.Success) && (NoOfSelectingFeatures > 0))
                {
                    _SelectingNodeNames.Clear();

                    for (UInt32 FeatureIndex = 0; FeatureIndex < NoOfSelectingFeatures; FeatureIndex++)
                    {
                        IntPtr SelectedBydNodeHandle = IntPtr.Zero;
                        Err = Elvimex_FactoryWrapper.J_Node_GetSelectingFeatureByIndex(nodeHandle, FeatureIndex, out SelectedBydNodeHandle);
                        if ((Err == Elvimex_FactoryWrapper.EFactoryError.Success))
                        {
                            // The constructor's shared buffer is reused for each selecting node's
                            // name, so its size is reset on every pass.
                            SizeOf_SB = (UInt32)SB.Capacity;
                            Err = Elvimex_FactoryWrapper.J_Node_GetName(SelectedBydNodeHandle, SB, ref SizeOf_SB, 0);
                            if ((Err == Elvimex_FactoryWrapper.EFactoryError.Success))
                            {
                                _SelectingNodeNames.Add(SB.ToString());
                            }
                        }
                    }
                }


				// NodeType has to be read before the branches below, because it decides which
				// alias, display and enumeration data are fetched.
				Err = Elvimex_FactoryWrapper.J_Node_GetType(nodeHandle, ref _NodeType);
				// The plain alias is read for every node type, unlike the typed aliases, which
				// depend on NodeType.
				Err = Elvimex_FactoryWrapper.J_Node_GetAlias(nodeHandle, out _AliasNodeHandle);
                // IFloat nodes get integer and enumeration aliases plus display notation and
                // precision. ISwissKnife nodes get only notation and precision. IInteger nodes get
                // only a float alias.
                if(NodeType == Elvimex_FactoryWrapper.EConfNodeType.IFloat)
                {
                    Err = Elvimex_FactoryWrapper.J_Node_GetIntAlias(nodeHandle, ref _IntegerAliasNodeHandle);
                    Err = Elvimex_FactoryWrapper.J_Node_GetEnumAlias(nodeHandle, ref _EnumAliasNodeHandle);

                    Err = Elvimex_FactoryWrapper.J_Node_GetDisplayNotation(nodeHandle, ref _DisplayNotation);
                    Err = Elvimex_FactoryWrapper.J_Node_GetDisplayPrecision(nodeHandle, ref _DisplayPrecision);
                }
                else if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.ISwissKnife)
                {
                    Err = Elvimex_FactoryWrapper.J_Node_GetDisplayNotation(nodeHandle, ref _DisplayNotation);
                    Err = Elvimex_FactoryWrapper.J_Node_GetDisplayPrecision(nodeHandle, ref _DisplayPrecision);
                }
                else if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IInteger)
                {
                    Err = Elvimex_FactoryWrapper.J_Node_GetFloatAlias(nodeHandle, ref _FloatAliasNodeHandle);
                }
				else if(NodeType == Elvimex_FactoryWrapper.EConfNodeType.IEnumeration)
				{
					// Get all IEnumEntry(s) nodes
					UInt32 NumberOfEnumEntries = 0;
					// Same entry walk as the EnumValues getter, filling _EnumValues at
					// construction time. FindEnumValue relies on this array until EnumValues is
					// read again and replaces it.
					Err = Elvimex_FactoryWrapper.J_Node_GetNumOfEnumEntries(nodeHandle, ref NumberOfEnumEntries);
					if(NumberOfEnumEntries > 0)
					{
						_EnumValues = new IEnumValue[NumberOfEnumEntries];

						for(uint EnumIndex=0; EnumIndex < NumberOfEnumEntries; EnumIndex++)
						{
							IntPtr EnumNodeHandle;
							Err = Elvimex_FactoryWrapper.J_Node_GetEnumEntryByIndex(nodeHandle, EnumIndex, out EnumNodeHandle);

							Elvimex_FactoryWrapper.EConfAccessMode EnumEntryAccessMode= Elvimex_FactoryWrapper.EConfAccessMode._UndefinedAccesMode;
							Err = Elvimex_FactoryWrapper.J_Node_GetAccessMode(EnumNodeHandle, ref EnumEntryAccessMode);

							String EnumEntryName;
							String EnumEntryDisplayName;
							String EnumEntryDescription;
							Int64 EnumEntryValue = 0;
							
							SizeOf_SB = (UInt32)SB.Capacity;
							Err = Elvimex_FactoryWrapper.J_Node_GetName(EnumNodeHandle, SB, ref SizeOf_SB, 0);
							// Same prefix cut as in EnumValues: "EnumEntry_", this node's name and
							// one separator character are removed from the front of the entry
							// name.
							EnumEntryName = SB.ToString().Substring("EnumEntry_".Length + _Name.Length + 1);

							SizeOf_SB = (UInt32)SB.Capacity;
							Err = Elvimex_FactoryWrapper.J_Node_GetDisplayName(EnumNodeHandle, SB, ref SizeOf_SB);
							EnumEntryDisplayName = SB.ToString();
							if(EnumEntryDisplayName == "") // If no Displayname is found within the XML-File, then use the name instead
							{
								EnumEntryDisplayName = EnumEntryName;
							}

							SizeOf_SB = (UInt32)SB.Capacity;
							Err = Elvimex_FactoryWrapper.J_Node_GetDescription(EnumNodeHandle, SB, ref SizeOf_SB);
							EnumEntryDescription = SB.ToString();
							if(EnumEntryDescription == "") // If no Description is found within the XML-File, then use the Displayname instead
							{
								EnumEntryDescription = EnumEntryDisplayName;
							}
							
							Elvimex_FactoryWrapper.J_Node_GetEnumEntryValue(EnumNodeHandle, ref EnumEntryValue);

							IEnumValue EnumValue = new IEnumValue(EnumEntryName, EnumEntryDisplayName, EnumEntryDescription, EnumEntryValue, EnumEntryAccessMode);
							_EnumValues[EnumIndex] = EnumValue;
						}
					}
				}

                // Check for representation
                StringBuilder FeatureSB = new StringBuilder(100);
                // Each of the three optional lookups below has its own 100-character buffer and
                // size instead of reusing the constructor's shared buffer.
                UInt32 SizeOf_FeatureSB = (UInt32)FeatureSB.Capacity;
                StringBuilder ValueSB = new StringBuilder(100);
                UInt32 SizeOf_ValueSB = (UInt32)ValueSB.Capacity;

                Err = Elvimex_FactoryWrapper.J_Node_GetPropertyByName(NodeHandle, "Representation", FeatureSB, ref SizeOf_FeatureSB, ValueSB, ref SizeOf_ValueSB);
                if ((Err == Elvimex_FactoryWrapper.EFactoryError.Success) && (!FeatureSB.ToString().Equals("")))
                {
                    // The returned text is parsed by name into the representation enum. It must
                    // match a member name exactly, or Enum.Parse throws ArgumentException out of
                    // the constructor. An empty name or a failed call leaves
                    // _UndefinedRepresentation.
                    _Representation = (Elvimex_FactoryWrapper.EConfRepresentation)Enum.Parse(_Representation.GetType(), FeatureSB.ToString());
                }

                // Check for Unit
                StringBuilder UnitSB = new StringBuilder(100);
                UInt32 SizeOf_UnitSB = (UInt32)UnitSB.Capacity;

                Err = Elvimex_FactoryWrapper.J_Node_GetUnit(NodeHandle, UnitSB, ref SizeOf_UnitSB);
                // An empty unit or a failed call leaves _Unit empty and DisplayName unchanged.
                if ((Err == Elvimex_FactoryWrapper.EFactoryError.Success) && (!UnitSB.ToString().Equals("")))
                {
                    _Unit = UnitSB.ToString();
                    // This is appended after the tooltip and description fallbacks ran, so those
                    // never carry the unit. A node with display name Exposure Time and unit us
                    // shows Exposure Time (us), while a tooltip that fell back stays Exposure
                    // Time.
                    _DisplayName += " (" + _Unit + ")";
                }


                // Check for Documentation URL
                StringBuilder DocuSB = new StringBuilder(100);
                UInt32 SizeOf_DocuSB = (UInt32)DocuSB.Capacity;

                Err = Elvimex_FactoryWrapper.J_Node_GetDocuURL(NodeHandle, DocuSB, ref SizeOf_DocuSB);
                // DocuURL is replaced only by non-empty text from a successful call.
                if ((Err == Elvimex_FactoryWrapper.EFactoryError.Success) && (!DocuSB.ToString().Equals("")))
                {
                    _DocuURL = DocuSB.ToString();
                }
			} // Err == SUCCESS
		}

        /// <summary>
        /// Empty body. No native handle is released when an instance is collected.
        /// </summary>
        ~CNode()
        {
        }
        #endregion

        #region property implementations
        [Category("Node Access")]
        [DisplayName("Access mode"), Description("Current access mode of the node. The access mode might change at runtime depending on the values of other nodes.")]
        public Elvimex_FactoryWrapper.EConfAccessMode AccessMode
        {
            // Queried live on every read, so the result can change as other nodes change. Any
            // error is turned into an exception and then discarded, and the caller gets value as
            // it stands, starting at _UndefinedAccesMode. IsReadable, IsWritable, IsImplemented,
            // IsAvailable and both sides of Value all go through this getter.
            get
            {
                Elvimex_FactoryWrapper.EConfAccessMode value = Elvimex_FactoryWrapper.EConfAccessMode._UndefinedAccesMode;
                try
                {
                    Elvimex_FactoryWrapper.ThrowFactoryException(Elvimex_FactoryWrapper.J_Node_GetAccessMode(NodeHandle, ref value));
                }
                catch (System.Exception)
                {
                }
                return value;
            }
            // Imposes the mode through the native call and drops any failure without a trace.
            // ImposeAccessMode below returns the error code instead.
            set
            {
                try
                {
                    Elvimex_FactoryWrapper.ThrowFactoryException(Elvimex_FactoryWrapper.J_Node_ImposeAccessMode(NodeHandle, value));
                }
                catch (System.Exception)
                {
                }
            }
        }
        /// <remarks>
        ///  This method can be used to overrule the current access of a GenICam node
        ///  Example:
        ///  myNode.ImposeAccessMode(EConf_AccessMode.RO)
        ///  
        ///  Please see the documentation of the GenICam standard for a further explanation
        /// </remarks>
        public Elvimex_FactoryWrapper.EFactoryError ImposeAccessMode(Elvimex_FactoryWrapper.EConfAccessMode accessMode)
        {
            // Returns the wrapper's error code as it is instead of throwing. Callers that need to
            // know whether the mode took effect should use this rather than the AccessMode setter.
            return Elvimex_FactoryWrapper.J_Node_ImposeAccessMode(NodeHandle, accessMode);
        }


        [Category("GenICam")]
        [DisplayName("Visibility"), Description("Current recommended visibility of the node")]
        public Elvimex_FactoryWrapper.EConfVisibility Visibility
        {
            // Read live on each access. Errors are swallowed the same way as in AccessMode, so a
            // failed query returns _UndefinedVisibility.
            get
            {
                Elvimex_FactoryWrapper.EConfVisibility value = Elvimex_FactoryWrapper.EConfVisibility._UndefinedVisibility;
                try
                {
                    Elvimex_FactoryWrapper.ThrowFactoryException(Elvimex_FactoryWrapper.J_Node_GetVisibility(NodeHandle, ref value));
                }
                catch (System.Exception)
                {
                }
                return value;
            }
            // Failures of the imposed visibility are discarded. ImposeVisibility returns the code
            // instead.
            set
            {
                try
                {
                    Elvimex_FactoryWrapper.ThrowFactoryException(Elvimex_FactoryWrapper.J_Node_ImposeVisibility(NodeHandle, value));
                }
                catch (System.Exception)
                {
                }
            }
        }
        /// <remarks>
        /// This method can be used to overrule the current visibility of a GenICam node
        /// 
        /// Example:
        /// myNode.ImposeVisibility(EConf_Visibility.Invisible);
        ///  
        /// Please see the documentation of the GenICam standard for a further explanation
        /// </remarks>
        public Elvimex_FactoryWrapper.EFactoryError ImposeVisibility(Elvimex_FactoryWrapper.EConfVisibility visibility)
        {
            // Returns the error code directly rather than throwing or hiding it.
            return Elvimex_FactoryWrapper.J_Node_ImposeVisibility(NodeHandle, visibility);
        }
        #endregion

        #region Call methods
        public void ExecuteCommand()
        {
            // Does nothing for any type other than ICommand. For a command node, a failing call is
            // thrown as an exception. The Value setter can also execute a command, but only when
            // the node is writable.
            if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.ICommand)
            {
                Elvimex_FactoryWrapper.ThrowFactoryException(Elvimex_FactoryWrapper.J_Node_ExecuteCommand(NodeHandle));
            }
        }
        #endregion

        #region Node property visualisation handling
        /// <summary>
        /// Minimum value for the node. The value type depends on the node type
        /// </summary>
        [Category("Value and limits")]
        [DisplayName("Minimum"), Description("Minimum value for the node. The value type depends on the node type")]
        public object Min
        {
            get
            {
                // Only IInteger and IFloat query the node. Register and converter types get fixed
                // full-range bounds, and every other type yields null. The integer constants are
                // boxed as Int32 while the IInteger branch returns a boxed Int64, so callers
                // should use Convert rather than a direct unboxing cast.
                if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IInteger)
                {
                    Int64 tmpValue = 0;
                    // A failing read throws, unlike AccessMode and Visibility, which hide errors.
                    Elvimex_FactoryWrapper.ThrowFactoryException(Elvimex_FactoryWrapper.J_Node_GetMinInt64(NodeHandle, ref tmpValue));
                    return tmpValue;
                }
                else if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IFloat)
                {
                    double tmpValue = 0;
                    Elvimex_FactoryWrapper.ThrowFactoryException(Elvimex_FactoryWrapper.J_Node_GetMinDouble(NodeHandle, ref tmpValue));
                    return tmpValue;
                }
                else if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IIntReg)
                {
                    return int.MinValue;
                }
                else if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IIntConverter)
                {
                    return int.MinValue;
                }
                else if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IConverter)
                {
                    return double.MinValue;
                }
                else if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IFloatReg)
                {
                    return double.MinValue;
                }
                return null;
            }
        }

        /// <summary>
        /// Maximum value for the node. The value type depends on the node type
        /// </summary>
        [Category("Value and limits")]
        [DisplayName("Maximum"), Description("Maximum value for the node. The value type depends on the node type")]
        public object Max
        {
            get
            {
                // Mirrors Min: live limits for IInteger and IFloat, type-wide constants for
                // register and converter types, and null otherwise. The IIntReg and IIntConverter
                // constants are Int32, not Int64.
                if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IInteger)
                {
                    Int64 tmpValue = 0;
                    Elvimex_FactoryWrapper.ThrowFactoryException(Elvimex_FactoryWrapper.J_Node_GetMaxInt64(NodeHandle, ref tmpValue));
                    return tmpValue;
                }
                else if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IFloat)
                {
                    double tmpValue = 0;
                    Elvimex_FactoryWrapper.ThrowFactoryException(Elvimex_FactoryWrapper.J_Node_GetMaxDouble(NodeHandle, ref tmpValue));
                    return tmpValue;
                }
                else if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IIntReg)
                {
                    return int.MaxValue;
                }
                else if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IIntConverter)
                {
                    return int.MaxValue;
                }
                else if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IConverter)
                {
                    return double.MaxValue;
                }
                else if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IFloatReg)
                {
                    return double.MaxValue;
                }
                return null;
            }
        }

        /// <summary>
        /// Increment value for the node. The value type depends on the node type
        /// </summary>
        [Category("Value and limits")]
        [DisplayName("Increment"), Description("Increment value for the node. The value type depends on the node type")]
        public object Inc
        {
            get
            {
                // IInteger asks the node directly. IFloat first checks whether the node defines an
                // increment at all. Register and converter types return a constant 1 (Int32) or
                // 1.0, and other types return null.
                if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IInteger)
                {
                    Int64 tmpValue = 1;
                    Elvimex_FactoryWrapper.ThrowFactoryException(Elvimex_FactoryWrapper.J_Node_GetInc(NodeHandle, ref tmpValue));
                    return tmpValue;
                }
                else if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IFloat)
                {
                    double tmpValue = 1;
                    UInt32 HasIncrement = 0;
                    Elvimex_FactoryWrapper.ThrowFactoryException(Elvimex_FactoryWrapper.J_Node_GetFloatHasInc(NodeHandle, ref HasIncrement));
                    // A zero has-increment flag skips the second call and leaves tmpValue at 1. A
                    // float node without an increment therefore reports 1.0.
                    if (HasIncrement != 0)
                    {
                        Elvimex_FactoryWrapper.ThrowFactoryException(Elvimex_FactoryWrapper.J_Node_GetFloatInc(NodeHandle, ref tmpValue));
                    }
                    return tmpValue;
                }
                else if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IIntReg)
                {
                    return 1;
                }
                else if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IIntConverter)
                {
                    return 1;
                }
                else if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IConverter)
                {
                    return 1.0;
                }
                else if (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IFloatReg)
                {
                    return 1.0;
                }
                return null;
            }
        }

        /// <summary>
        /// Length of a Register node (in bytes). The value type depends on the node type
        /// </summary>
        [Category("Value and limits")]
        [DisplayName("Length"), Description("Length of a Register node (in bytes). The value type depends on the node type")]
        public object Length
        {
            get
            {
                // Only register-backed node types have a length. The Value getter and setter use
                // it to size buffers for IRegister and IFloatReg. It is boxed as UInt64, and a
                // read error throws.
                if ((NodeType == Elvimex_FactoryWrapper.EConfNodeType.IRegister) ||
                    (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IIntReg) ||
                    (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IFloatReg) ||
                    (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IStringReg) ||
                    (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IMaskedIntReg))
                {
                    UInt64 tmpValue = 0;
                    Elvimex_FactoryWrapper.ThrowFactoryException(Elvimex_FactoryWrapper.J_Node_GetRegisterLength(NodeHandle, ref tmpValue));
                    return tmpValue;
                }
                return null;
            }
        }

        /// <summary>
        /// Address of a Register node. The value type depends on the node type
        /// </summary>
        [Category("Value and limits")]
        [DisplayName("Address"), Description("Address of a Register node. The value type depends on the node type")]
        public object Address
        {
            get
            {
                // Same set of register types as Length. It returns the register address boxed as
                // UInt64, or null for any other type.
                if ((NodeType == Elvimex_FactoryWrapper.EConfNodeType.IRegister) ||
                    (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IIntReg) ||
                    (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IFloatReg) ||
                    (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IStringReg) ||
                    (NodeType == Elvimex_FactoryWrapper.EConfNodeType.IMaskedIntReg))
                {
                    UInt64 tmpValue = 0;
                    Elvimex_FactoryWrapper.ThrowFactoryException(Elvimex_FactoryWrapper.J_Node_GetRegisterAddress(NodeHandle, ref tmpValue));
                    return tmpValue;
                }
                return null;
            }
        }

        /// <remarks>
        /// 
        /// This method may call the callback functions for nodes that need to be invalidated
        /// 
        /// You don't have need to call this method
        /// 
        /// </remarks>
        public void Invalidate()
        {
            // Any error from the native invalidate call is thrown.
            Elvimex_FactoryWrapper.ThrowFactoryException(Elvimex_FactoryWrapper.J_Node_Invalidate(NodeHandle));
        }

        [Category("Node Access")]
        [DisplayName("Readable?"), Description("Is the node value readable. This is calculated based on the current access mode")]
        public Boolean IsReadable
        {
            get
            {
                // Each call triggers one live AccessMode query. A failed query yields
                // _UndefinedAccesMode, which counts as neither readable nor writable.
                Elvimex_FactoryWrapper.EConfAccessMode AccessMode = this.AccessMode;
                return (AccessMode == Elvimex_FactoryWrapper.EConfAccessMode.RO) || (AccessMode == Elvimex_FactoryWrapper.EConfAccessMode.RW);
            }
        }

        [Category("Node Access")]
        [DisplayName("Writable?"), Description("Is the node value writable. This is calculated based on the current access mode")]
        public Boolean IsWritable
        {
            get
            {
                Elvimex_FactoryWrapper.EConfAccessMode AccessMode = this.AccessMode;
                // Only WO and RW count as writable. RO, NA, NI and an undefined mode all give
                // false.
                return (AccessMode == Elvimex_FactoryWrapper.EConfAccessMode.WO) || (AccessMode == Elvimex_FactoryWrapper.EConfAccessMode.RW);
            }
        }

        [Category("Node Access")]
        [DisplayName("Implemented?"), Description("Is the node implemented. This is calculated based on the current access mode")]
        public Boolean IsImplemented
        {
            get
            {
                Elvimex_FactoryWrapper.EConfAccessMode AccessMode = this.AccessMode;
                // Only NI counts as not implemented. An undefined mode from a failed query, or NA,
                // still reports true.
                return !((AccessMode == Elvimex_FactoryWrapper.EConfAccessMode.NI));
            }
        }

        [Category("Node Access")]
        [DisplayName("Available?"), Description("Is the node value available. This is calculated based on the current access mode")]
        public Boolean IsAvailable
        {
            get
            {
                Elvimex_FactoryWrapper.EConfAccessMode AccessMode = this.AccessMode;
                // Available means neither NA nor NI. An undefined mode from a failed query
                // therefore counts as available.
                return (AccessMode != Elvimex_FactoryWrapper.EConfAccessMode.NA) && (!(AccessMode == Elvimex_FactoryWrapper.EConfAccessMode.NI));
            }
        }


        /// <summary>
        /// Managed datatype of the internal value representation of the node value
        /// </summary>
        [Category("Value and limits")]
        [DisplayName("Value type"), Description("Managed datatype of the internal value representation of the node value")]
        public Type NodeValueType
        {
            get
            {
                // Maps each node type to the managed type Value works with. Non-value nodes,
                // enumerations and unknown types fall back to string. The mapping is fixed per
                // type and does not inspect the live value; an enumeration's Value can actually be
                // an IEnumValue, an Int64 or an empty string.
                switch (NodeType)
                {
                    case Elvimex_FactoryWrapper.EConfNodeType.UnknowNodeType:
                        return typeof(string);
                    case Elvimex_FactoryWrapper.EConfNodeType.INode: // Not a value node
                        return typeof(string);
                    case Elvimex_FactoryWrapper.EConfNodeType.ICategory: // Not a value node
                        return typeof(string);
                    case Elvimex_FactoryWrapper.EConfNodeType.IInteger:
                        return typeof(Int64);
                    case Elvimex_FactoryWrapper.EConfNodeType.IEnumeration:
                        return typeof(string);
                    case Elvimex_FactoryWrapper.EConfNodeType.IEnumEntry: // Not a value node
                        return typeof(string);
                    case Elvimex_FactoryWrapper.EConfNodeType.IMaskedIntReg:
                        return typeof(Int64);
                    case Elvimex_FactoryWrapper.EConfNodeType.IRegister:
                        return typeof(Byte[]);
                    case Elvimex_FactoryWrapper.EConfNodeType.IIntReg:
                        return typeof(Int64);
                    case Elvimex_FactoryWrapper.EConfNodeType.IFloat:
                        return typeof(double);
                    case Elvimex_FactoryWrapper.EConfNodeType.IFloatReg:
                        return typeof(double);
                    case Elvimex_FactoryWrapper.EConfNodeType.ISwissKnife:
                        return typeof(double);
                    case Elvimex_FactoryWrapper.EConfNodeType.IIntSwissKnife:
                        return typeof(Int64);
                    case Elvimex_FactoryWrapper.EConfNodeType.IIntKey:
                        return typeof(Int64);
                    case Elvimex_FactoryWrapper.EConfNodeType.ITextDesc:
                        return typeof(string);
                    case Elvimex_FactoryWrapper.EConfNodeType.IPort: // Not a value node
                        return typeof(string);
                    case Elvimex_FactoryWrapper.EConfNodeType.IConfRom: // Not a value node
                        return typeof(string);
                    case Elvimex_FactoryWrapper.EConfNodeType.IAdvFeatureLock: // Not a value node
                        return typeof(string);
                    case Elvimex_FactoryWrapper.EConfNodeType.ISmartFeature: // Not a value node
                        return typeof(string);
                    case Elvimex_FactoryWrapper.EConfNodeType.IStringReg: // Not a value node
                        return typeof(string);
                    case Elvimex_FactoryWrapper.EConfNodeType.IBoolean:
                        return typeof(bool);
                    case Elvimex_FactoryWrapper.EConfNodeType.ICommand: // Not a value node
                        return typeof(string);
                    case Elvimex_FactoryWrapper.EConfNodeType.IConverter:
                        return typeof(double);
                    case Elvimex_FactoryWrapper.EConfNodeType.IIntConverter:
                        return typeof(Int64);
                    case Elvimex_FactoryWrapper.EConfNodeType.IChunkPort: // Not a value node
                        return typeof(string);
                    case Elvimex_FactoryWrapper.EConfNodeType.INodeMap: // Not a value node
                        return typeof(string);
                    case Elvimex_FactoryWrapper.EConfNodeType.INodeMapDyn: // Not a value node
                        return typeof(string);
                    case Elvimex_FactoryWrapper.EConfNodeType.IDeviceInfo: // Not a value node
                        return typeof(string);
                    case Elvimex_FactoryWrapper.EConfNodeType.ISelector: // Not a value node
                        return typeof(string);
                    case Elvimex_FactoryWrapper.EConfNodeType.IPortConstruct: // Not a value node
                        return typeof(string);
                    default:
                        return typeof(string);
                }
            }
        }

        /// <summary>
        /// Value of the node. The datatype depends on the GenICam node type
        /// </summary>
        [Category("Value and limits")]
        [DisplayName("Value"), Description("Current value of the node. The value return type will depend on the GenICam node type")]
        public object Value
        {
            // Each branch reads live only when IsReadable is true. Otherwise it returns
            // _CachedValue, which is null if the setter was never used. Read errors are held in
            // retFactoryError and thrown once after the switch. Types marked as not for general
            // use return null.
            get
            {
                object retVal = null;
                Int64 Int64Value = 0;
                UInt64 SizeOfRegister = 0;
                byte[] ByteArray;
                double[] DoubleArray;
                double DoubleValue = 0;
                // A 255-character buffer is shared by the text-valued branches. Some of those
                // branches replace it with a fresh one before reading.
                StringBuilder SB = new StringBuilder(255);
                uint SizeOf_SB = (uint)SB.Capacity;
                GCHandle BufferHandle;
                IntPtr bufferPtr = IntPtr.Zero;
                Elvimex_FactoryWrapper.EFactoryError retFactoryError = Elvimex_FactoryWrapper.EFactoryError.Success;

                switch (NodeType)
                {
                    // Non-value nodes return a label built from the node name, so a grid still
                    // shows text for them.
                    case Elvimex_FactoryWrapper.EConfNodeType.UnknowNodeType:
                        retVal = "UnknowNodeType: " + Name;
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.INode: // Not a value node
                        retVal = "INode: " + Name;
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.ICategory: // Not a value node
                        retVal = "ICategory: " + Name;
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IInteger:
                    case Elvimex_FactoryWrapper.EConfNodeType.IMaskedIntReg:
                    case Elvimex_FactoryWrapper.EConfNodeType.IIntReg:
                        // IInteger, IMaskedIntReg and IIntReg share a single Int64 read.
                        if (this.IsReadable)
                        {
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_GetValueInt64(NodeHandle, false, ref Int64Value);
                            retVal = Int64Value;
                        }
                        else
                        {
                            retVal = _CachedValue;
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IEnumeration:
                        SizeOf_SB = (uint)SB.Capacity;

                        if(this.IsReadable)
                        {
                            // Maps the integer read back to the entry whose Value matches it.
                            // EnumValues is a property, so each use in this loop rebuilds the
                            // entries from the node. If no entry carries the value, the raw Int64
                            // is returned: reading 2 when the entries hold 0 and 1 gives a boxed
                            // 2L.
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_GetValueInt64(NodeHandle, false, ref Int64Value);
                            for(int CurrentEnumIndex = 0; CurrentEnumIndex < this.EnumValues.Length; CurrentEnumIndex ++)
                            {
                                if(EnumValues[CurrentEnumIndex].Value == Int64Value)
                                {
                                    retVal = EnumValues[CurrentEnumIndex];
                                    break;
                                }
                            }
                            if(retVal == null)
                            {
                                retVal = Int64Value;
                            }
                        }
                        else
                        {
                            // An unreadable enumeration gives the cached value, or an empty string
                            // instead of null when nothing has been cached.
                            if (_CachedValue != null)
                            {
                                retVal = _CachedValue;
                            }
                            else
                            {
                                retVal = "";
                            }
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IRegister:
                        // The buffer is sized from the node's register length. A 4-byte register
                        // gives a byte[4], and the whole length is requested from the node.
                        SizeOfRegister = Convert.ToUInt64(this.Length);
                        ByteArray = new byte[SizeOfRegister];

                        if(this.IsReadable)
                        {
                            // The array is pinned so the garbage collector cannot move it while
                            // the native call writes into it. The pin is released right after the
                            // call.
                            BufferHandle = GCHandle.Alloc(ByteArray, GCHandleType.Pinned);
                            bufferPtr = BufferHandle.AddrOfPinnedObject();
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_GetValueRegister(NodeHandle, bufferPtr, SizeOfRegister);
                            BufferHandle.Free();
                            retVal = ByteArray;
                        }
                        else
                        {
                            retVal = _CachedValue;
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IFloat:
                        DoubleValue = 0.0;

                        if(this.IsReadable)
                        {
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_GetValueDouble(NodeHandle, false, ref DoubleValue);
                            retVal = DoubleValue;
                        }
                        else
                        {
                            retVal = _CachedValue;
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IFloatReg:
                        SizeOfRegister = Convert.ToUInt64(this.Length);
                        // One double is allocated per 8 bytes of register. A 16-byte register
                        // gives a double[2], which is filled by a raw register read through the
                        // pinned array.
                        DoubleArray = new double[SizeOfRegister / 8];

                        if(this.IsReadable)
                        {
                            BufferHandle = GCHandle.Alloc(DoubleArray, GCHandleType.Pinned);
                            bufferPtr = BufferHandle.AddrOfPinnedObject();
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_GetValueRegister(NodeHandle, bufferPtr, SizeOfRegister);
                            BufferHandle.Free();
                            retVal = DoubleArray;
                        }
                        else
                        {
                            retVal = _CachedValue;
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.ISwissKnife:
                        DoubleValue = 0.0;

                        if(this.IsReadable)
                        {
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_GetValueDouble(NodeHandle, false, ref DoubleValue);
                            retVal = DoubleValue;
                        }
                        else
                        {
                            retVal = _CachedValue;
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IIntSwissKnife:
                        Int64Value = 0;

                        if(this.IsReadable)
                        {
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_GetValueInt64(NodeHandle, false, ref Int64Value);
                            retVal = Int64Value;
                        }
                        else
                        {
                            retVal = _CachedValue; 
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IIntKey:
                        Int64Value = 0;

                        if(this.IsReadable)
                        {
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_GetValueInt64(NodeHandle, false, ref Int64Value);
                            retVal = Int64Value;
                        }
                        else
                        {
                            retVal = _CachedValue;
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.ITextDesc:
                        SB = new StringBuilder(255);
                        SizeOf_SB = (uint)SB.Capacity;

                        if(this.IsReadable)
                        {
                            // Text is read into a fresh 255-character buffer. The size passed in
                            // is its capacity.
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_GetValueString(NodeHandle, false, SB, ref SizeOf_SB);
                            retVal = SB.ToString();
                        }
                        else
                        {
                            retVal = _CachedValue;
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IPort: // Don't think this node type is meant for general public
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IConfRom: // Don't think this node type is meant for general public
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IAdvFeatureLock:// Don't think this node type is meant for general public
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.ISmartFeature:// Don't think this node type is meant for general public
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IStringReg:
                        SB = new StringBuilder(255);
                        SizeOf_SB = (uint)SB.Capacity;

                        if (this.IsReadable)
                        {
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_GetValueString(NodeHandle, false, SB, ref SizeOf_SB);
                            retVal = SB.ToString();
                        }
                        else
                        {
                            retVal = _CachedValue;
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IBoolean:
                        SB = new StringBuilder(255);
                        SizeOf_SB = (uint)SB.Capacity;

                        if (this.IsReadable)
                        {
                            // The boolean is read as text. Only exactly "1" gives true; "0" or any
                            // other text gives false.
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_GetValueString(NodeHandle, false, SB, ref SizeOf_SB);
                            if (SB.ToString().Equals("1"))
                            {
                                retVal = true;
                            }
                            else
                            {
                                retVal = false;
                            }
                        }
                        else
                        {
                            // An unreadable boolean gives the cached value, or false when nothing
                            // has been cached, so it never returns null.
                            if (_CachedValue != null)
                            {
                                retVal = _CachedValue;
                            }
                            else
                            {
                                retVal = false;
                            }
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.ICommand:
                        // Command nodes have no value. This is display text for a grid; execution
                        // happens through ExecuteCommand or the Value setter.
                        retVal = "Push to Execute Command ---->";
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IConverter:
                        DoubleValue = 0.0;

                        if (this.IsReadable)
                        {
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_GetValueDouble(NodeHandle, false, ref DoubleValue);
                            retVal = DoubleValue;
                        }
                        else
                        {
                            retVal = _CachedValue;
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IIntConverter:
                        Int64Value = 0;

                        if (this.IsReadable)
                        {
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_GetValueInt64(NodeHandle, false, ref Int64Value);
                            retVal = Int64Value;
                        }
                        else
                        {
                            retVal = _CachedValue;
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IChunkPort: // Don't think this node type is meant for general public
                        break; 
                    case Elvimex_FactoryWrapper.EConfNodeType.INodeMap: // Don't think this node type is meant for general public
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.INodeMapDyn: // Don't think this node type is meant for general public
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IDeviceInfo:
                        SB = new StringBuilder(255);
                        SizeOf_SB = (uint)SB.Capacity;
                        if(this.IsReadable)
                        {
                            // IDeviceInfo is read as text in the same way as ITextDesc and
                            // IStringReg.
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_GetValueString(NodeHandle, false, SB, ref SizeOf_SB);
                            retVal = SB.ToString();
                        }
                        else
                        {
                            retVal = _CachedValue;
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.ISelector: // Don't think this node type is meant for general public
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IPortConstruct: // Don't think this node type is meant for general public
                        break;
                }

                // Throws for any read error collected above. Branches that never called the node
                // leave Success, which passes through.
                Elvimex_FactoryWrapper.ThrowFactoryException(retFactoryError);
                return retVal;
            }
            set
            {
                // Errors from the write are collected in retFactoryError and thrown once after the
                // switch.
                Elvimex_FactoryWrapper.EFactoryError retFactoryError = Elvimex_FactoryWrapper.EFactoryError.Success;
                GCHandle BufferHandle;
                IntPtr bufferPtr = IntPtr.Zero;
                UInt64 SizeOfRegister = 0;
                // Stored before anything else. Even a write that is skipped because the node is
                // not writable, or that fails, still changes what the getter returns for
                // unreadable nodes.
                _CachedValue = value;
                switch (NodeType)
                {
                    case Elvimex_FactoryWrapper.EConfNodeType.IInteger:
                    case Elvimex_FactoryWrapper.EConfNodeType.IMaskedIntReg:
                    case Elvimex_FactoryWrapper.EConfNodeType.IIntReg:
                        // A null value is cached but not written for the integer types. Strings go
                        // to the node as text, so the node does the parsing. Any other object is
                        // turned into text and parsed as Int64: a double 3.0 becomes "3" and
                        // parses, while 3.5 fails with FormatException.
                        if (value != null)
                        {
                            if (this.IsWritable)
                            {
                                if (value is String)
                                {
                                    retFactoryError = Elvimex_FactoryWrapper.J_Node_SetValueString(NodeHandle, false, (String)value);
                                }
                                else
                                {
                                    retFactoryError = Elvimex_FactoryWrapper.J_Node_SetValueInt64(NodeHandle, false, Int64.Parse(value.ToString()));
                                }
                            }
                        }
                        break;
					case Elvimex_FactoryWrapper.EConfNodeType.IEnumeration:
                        if (this.IsWritable)
                        {
                            // A string is matched against each entry's Name or DisplayName, and
                            // the first match wins. If none matches, nothing is written and no
                            // error is raised.
                            if (value is String)
                            {
                                foreach (IEnumValue EnumVal in this.EnumValues)
                                {
                                    if ((EnumVal.Name.Equals((String)value)) || (EnumVal.DisplayName.Equals((String)value)))
                                    {
                                        retFactoryError = Elvimex_FactoryWrapper.J_Node_SetValueInt64(NodeHandle, false, EnumVal.Value);
                                        break;
                                    }
                                }
                            }
                            else if (value is IEnumValue)
                            {
                                // An IEnumValue, or any other object converted with
                                // Convert.ToInt64, is written by its integer value. These paths
                                // pass true as the second argument, while the string path passes
                                // false.
                                retFactoryError = Elvimex_FactoryWrapper.J_Node_SetValueInt64(NodeHandle, true, ((IEnumValue)value).Value);
                            }
	                        else
		                    {
                                retFactoryError = Elvimex_FactoryWrapper.J_Node_SetValueInt64(NodeHandle, true, Convert.ToInt64(value));
		                    }	
                        }
						break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IRegister:
                        // The register length caps how many bytes are written.
                        SizeOfRegister = Convert.ToUInt64(this.Length);
                        byte[] ByteArray = value as byte[] ;

                        if(this.IsWritable)
                        {
                            BufferHandle = GCHandle.Alloc(value, GCHandleType.Pinned);
                            bufferPtr = BufferHandle.AddrOfPinnedObject();
                            // Writes the smaller of the register length and the array length. A
                            // 4-byte register given a byte[6] receives the first 4 bytes; given a
                            // byte[2], only 2 bytes are written.
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_SetValueRegister(NodeHandle, bufferPtr, Math.Min(SizeOfRegister, Convert.ToUInt64(ByteArray.Length)));
                            BufferHandle.Free();
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IFloat:
                        if(this.IsWritable)
                        {
                                // Any value is converted through its text form, so both 1.5 and
                                // "1.5" work. Parsing follows the current culture's number format.
                                retFactoryError = Elvimex_FactoryWrapper.J_Node_SetValueDouble(NodeHandle, false, Double.Parse(value.ToString()));
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IFloatReg:
                        SizeOfRegister = Convert.ToUInt64(this.Length);
                        double[] DoubleArray = value as double[];
                        if(this.IsWritable)
                        {
                            BufferHandle = GCHandle.Alloc(value, GCHandleType.Pinned);
                            bufferPtr = BufferHandle.AddrOfPinnedObject();
                            // The array length is counted in bytes, 8 per double. One double
                            // written to a 16-byte register sends 8 bytes.
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_SetValueRegister(NodeHandle, bufferPtr, Math.Min(SizeOfRegister, Convert.ToUInt64(DoubleArray.Length*8)));
                            BufferHandle.Free();
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IIntKey:
                        if(this.IsWritable)
                        {
                            // As with the integer types, the value's text form is parsed as Int64
                            // before writing.
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_SetValueInt64(NodeHandle, false, Int64.Parse(value.ToString()));
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IStringReg:
                        if (this.IsWritable)
                        {
                            // Direct cast, so any value that is not a string throws
                            // InvalidCastException.
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_SetValueString(NodeHandle, false, (String)value);
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IBoolean:
                        if (this.IsWritable)
                        {
                            // true or a number equal to 1 writes "1". false or any other number,
                            // for example 2, writes "0".
                            if (value is Boolean)
                            {
                                if ((Boolean)value)
                                {
                                    retFactoryError = Elvimex_FactoryWrapper.J_Node_SetValueString(NodeHandle, false, "1");
                                }
                                else
                                {
                                    retFactoryError = Elvimex_FactoryWrapper.J_Node_SetValueString(NodeHandle, false, "0");
                                }
                            }
                            else
                            {
                                if (Convert.ToInt64(value) == 1)
                                {
                                    retFactoryError = Elvimex_FactoryWrapper.J_Node_SetValueString(NodeHandle, false, "1");
                                }
                                else
                                {
                                    retFactoryError = Elvimex_FactoryWrapper.J_Node_SetValueString(NodeHandle, false, "0");
                                }
                            }
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.ICommand:
                        if (this.IsWritable)
                        {
                            // Any assignment to a writable command node executes the command. The
                            // assigned value itself is only cached.
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_ExecuteCommand(NodeHandle);
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IConverter:
                        if (this.IsWritable)
                        {
                            // Unboxing cast: only a boxed double is accepted, so an int or a
                            // string throws InvalidCastException.
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_SetValueDouble(NodeHandle, false, (double)value);
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IIntConverter:
                        if (this.IsWritable)
                        {
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_SetValueInt64(NodeHandle, false, Int64.Parse(value.ToString()));
                        }
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.ISelector:
                        if (this.IsWritable)
                        {
                            // Unboxing cast: the value must be a boxed Int64, so an int value
                            // throws InvalidCastException.
                            retFactoryError = Elvimex_FactoryWrapper.J_Node_SetValueInt64(NodeHandle, false, (Int64)value);
                        }
                        break;
            // Don't think these node types are meant for general public
                    case Elvimex_FactoryWrapper.EConfNodeType.UnknowNodeType:
                        // For all types from here on, the assignment only updates _CachedValue and
                        // nothing is sent to the node. This includes ITextDesc and IDeviceInfo,
                        // which the getter does read.
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.INode: // Not a value node
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.ICategory: // Not a value node
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IEnumEntry: // Not a value node
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.ISwissKnife: // Not a value node
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IIntSwissKnife: // Not a value node
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.ITextDesc:
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IPort: // Not a value node
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IConfRom: // Not a value node
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IAdvFeatureLock:// Not a value node
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.ISmartFeature:// Not a value node
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IChunkPort: // Not a value node
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.INodeMap: // Not a value node
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.INodeMapDyn: // Not a value node
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IDeviceInfo:
                        break;
                    case Elvimex_FactoryWrapper.EConfNodeType.IPortConstruct: // Not a value node
                        break;
                }

                // Throws for a write error. Branches that skipped the write because the node was
                // not writable leave Success, so they raise nothing.
                Elvimex_FactoryWrapper.ThrowFactoryException(retFactoryError);
            }
        }
        #endregion

        #region Class implementation
        /// <summary>
        /// Makes a property grid show an IEnumValue as its DisplayName while still letting it
        /// expand into its properties. All other conversions go to the base converter.
        /// </summary>
        internal class EnumValueConverter : ExpandableObjectConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
            {
                if ((destType == typeof(string)) && (value is IEnumValue))
                {
                    return ((IEnumValue)value).DisplayName;
                }
                return base.ConvertTo(context, culture, value, destType);
            }
        }

        /// <summary>
        /// An immutable snapshot of one enumeration entry, taken when the entries are read. Its
        /// access mode and the flags derived from it do not follow later changes on the device.
        /// </summary>
        [TypeConverter(typeof(EnumValueConverter))]
        public class IEnumValue
        {
            /// <summary>
            /// Stores the already-resolved texts. Name is the short name after the prefix cut, and
            /// DisplayName and Description have had their fallbacks applied.
            /// </summary>
            public IEnumValue(String Name, String DisplayName, String Description, Int64 Value, Elvimex_FactoryWrapper.EConfAccessMode AccessMode)
            {
                this.myName = Name;
                this.myDisplayName = DisplayName;
                this.myDiscription = Description;
                this.myValue = Value;
                this.myAccessMode = AccessMode;
            }

            #region property implementation
            [DisplayName("GenICam Name"), Description("Name of the IEnumEntry node")]
            public String Name
            {
                get { return myName; }
            }

            [DisplayName("Display name"), Description("Display name of the IEnumEntry node")]
            public String DisplayName
            {
                get { return myDisplayName; }
            }

            [DisplayName("Description"), Description("Description of the IEnumEntry node")]
            public String Description
            {
                get { return myDiscription; }
            }

            [DisplayName("Value"), Description("Integer value of the IEnumEntry node")]
            public Int64 Value
            {
                get { return myValue; }
            }

            [DisplayName("Access mode"), Description("Access Mode of the IEnumEntry node")]
            public Elvimex_FactoryWrapper.EConfAccessMode AccessMode
            {
                get { return myAccessMode; }
            }

            /// <summary>
            /// Derived from the access mode captured when the entry was read. Only RO and RW count
            /// as readable.
            /// </summary>
            [Category("Node Access")]
            [DisplayName("Readable?"), Description("Is the IEnumEntry node value readable. This is calculated based on the current access mode")]
            public Boolean IsReadable
            {
                get
                {
                    Elvimex_FactoryWrapper.EConfAccessMode AccessMode = this.myAccessMode;
                    return (AccessMode == Elvimex_FactoryWrapper.EConfAccessMode.RO) || (AccessMode == Elvimex_FactoryWrapper.EConfAccessMode.RW);
                }
            }

            [Category("Node Access")]
            [DisplayName("Writable?"), Description("Is the IEnumEntry node value writable. This is calculated based on the current access mode")]
            public Boolean IsWritable
            {
                get
                {
                    Elvimex_FactoryWrapper.EConfAccessMode AccessMode = this.myAccessMode;
                    // Derived from the captured access mode. Only WO and RW count as writable.
                    return (AccessMode == Elvimex_FactoryWrapper.EConfAccessMode.WO) || (AccessMode == Elvimex_FactoryWrapper.EConfAccessMode.RW);
                }
            }

            [Category("Node Access")]
            [DisplayName("Implemented?"), Description("Is the IEnumEntry node implemented. This is calculated based on the current access mode")]
            public Boolean IsImplemented
            {
                get
                {
                    Elvimex_FactoryWrapper.EConfAccessMode AccessMode = this.myAccessMode;
                    // Only NI counts as not implemented, so an entry whose mode stayed
                    // _UndefinedAccesMode reports true.
                    return !((AccessMode == Elvimex_FactoryWrapper.EConfAccessMode.NI));
                }
            }

            [Category("Node Access")]
            [DisplayName("Available?"), Description("Is the IEnumEntry node value available. This is calculated based on the current access mode")]
            public Boolean IsAvailable
            {
                get
                {
                    Elvimex_FactoryWrapper.EConfAccessMode AccessMode = this.myAccessMode;
                    // Derived from the captured mode: available unless the entry was NA or NI.
                    return (AccessMode != Elvimex_FactoryWrapper.EConfAccessMode.NA) && (!(AccessMode == Elvimex_FactoryWrapper.EConfAccessMode.NI));
                }
            }

            #endregion

            #region private implementation
            private String myName;
            private String myDisplayName;
            private String myDiscription;
            private Int64 myValue;
            /// <summary>
            /// Stays _UndefinedAccesMode only if the caller passes that value. The constructor
            /// always overwrites it.
            /// </summary>
            private Elvimex_FactoryWrapper.EConfAccessMode myAccessMode = Elvimex_FactoryWrapper.EConfAccessMode._UndefinedAccesMode;
            #endregion

            #region Class method implementation
            /// <summary>
            /// Returns DisplayName, so lists and text views show an entry the same way the grid
            /// converter does.
            /// </summary>
            public override string ToString()
            {
                return this.DisplayName;
            }
            #endregion
        }
        #endregion
    }
}
