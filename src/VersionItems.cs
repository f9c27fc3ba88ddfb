/*
 * Defines a query for VersionItem rows bound to the sf_GetVersionItems procedure, with its
 * attribute ordering results by Version descending and setting no row limit. Four optional match
 * conditions are held in virtual properties. nn_SaveQueryData writes them to the query serializer
 * under keys equal to their ConditionField names. GetResults fills every condition and then calls
 * LoadAll, and VersionItems_TB exposes the type to the designer toolbox.
 */
using System;

using System.ComponentModel;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Designer;

namespace Telerik.Versioning.Data
{
    /// <summary>
    /// Summary description for VersionItems.
    /// </summary>
    [ToolboxItem(false)]
    [QueryProcedure("VersionItems", ProcedureName="sf_GetVersionItems", OrderBy="Version DESC")]
    public class VersionItems : QueryProcedure<VersionItem>
    {

        public VersionItems()
        {
        }

        /// <summary>
        /// Backing field for the Application condition; null until a value is set.
        /// </summary>
        string _fld__Application;

        [QueryCondition(QueryCondition.Match,ConditionField="Application",Optional=true)]
        [StringValue(Length=50)]
        public virtual string Application
        {
            get { return _fld__Application; }
            set { _fld__Application = value; }
        }
        
        string _fld__Modifier;

        [QueryCondition(QueryCondition.Match,ConditionField="Modifier",Optional=true)]
        [StringValue(Length=50)]
        public virtual string Modifier
        {
            get { return _fld__Modifier; }
            set { _fld__Modifier = value; }
        }
        
        /// <summary>
        /// An unassigned Guid field holds Guid.Empty, not null, so this condition always carries
        /// some Guid value.
        /// </summary>
        Guid _fld__ID;

        [QueryCondition(QueryCondition.Match,ConditionField="ID",Optional=true)]
        [GuidValue(Nullable=true)]
        public virtual Guid ID
        {
            get { return _fld__ID; }
            set { _fld__ID = value; }
        }
        
        /// <summary>
        /// Nullable int, so leaving CultureID unset keeps it null.
        /// </summary>
        int? _fld__CultureID;

        [QueryCondition(QueryCondition.Match,ConditionField="CultureID",Optional=true)]
        [IntegerValue(Nullable=true)]
        public virtual int? CultureID
        {
            get { return _fld__CultureID; }
            set { _fld__CultureID = value; }
        }

        /// <summary>
        /// The base call comes first, then the four conditions, each keyed by the same string as
        /// its ConditionField.
        /// </summary>
        protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
        {
            base.nn_SaveQueryData(serInfo);
            serInfo.SetValue("Application", this, _fld__Application, _fld__Application, typeof(string));
            serInfo.SetValue("Modifier", this, _fld__Modifier, _fld__Modifier, typeof(string));
            // Only ID and CultureID are converted with ValueToDS; Application and Modifier are
            // passed as stored.
            serInfo.SetValue("ID", this, GuidValueAttribute.ValueToDS(_fld__ID), GuidValueAttribute.ValueToDS(_fld__ID), typeof(Guid));
            serInfo.SetValue("CultureID", this, IntegerValueAttribute.ValueToDS(_fld__CultureID), IntegerValueAttribute.ValueToDS(_fld__CultureID), typeof(int));
        }

        /// <summary>
        /// All four setters run before LoadAll, so the query is issued with every condition
        /// assigned. Since p__CultureID is a non-nullable int, CultureID always holds a number
        /// here; for example, CultureID 7 is stored as 7.
        /// </summary>
        public static VersionItems GetResults(string p__Application, string p__Modifier, Guid p__ID, int p__CultureID)
        {
            VersionItems res = new VersionItems();
            res.Application = p__Application;
            res.Modifier = p__Modifier;
            res.ID = p__ID;
            res.CultureID = p__CultureID;
            res.LoadAll();
            return res;
        }
    }
    
    /// <summary>
    /// The query class is hidden by ToolboxItem(false), so the designer shows this entry, and
    /// ActualType reports VersionItems as the real query type.
    /// </summary>
    [ToolboxItem(typeof(QueryToolBoxItem))]
    public class VersionItems_TB : Query
    {
        public override Type ActualType()
        {
            return typeof(VersionItems);
        }

        public VersionItems_TB()
        {
        }
    }
}
