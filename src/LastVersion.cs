/*
 * Defines a query for VersionItem rows bound to the sf_GetLastVersion procedure, with its
 * attribute asking for Version in descending order and at most one row. Four optional match
 * conditions are held in properties. nn_SaveQueryData passes them to the serializer under the same
 * names as their condition fields. GetResults sets all four before calling LoadAll, and
 * LastVersion_TB offers the query type in the designer toolbox.
 */
using System;

using System.ComponentModel;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Designer;

namespace Telerik.Versioning.Data
{
    /// <summary>
    /// Summary description for LastVersion.
    /// </summary>
    [ToolboxItem(false)]
    [QueryProcedure("LastVersion", ProcedureName="sf_GetLastVersion", OrderBy="Version DESC",MaxRows=1)]
    public class LastVersion : QueryProcedure<VersionItem>
    {

        public LastVersion()
        {
        }

        /// <summary>
        /// Backing field for the Application condition; stays null until assigned.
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
        /// Guid is a value type, so an unset ID is Guid.Empty rather than null, even though
        /// GuidValue is declared nullable.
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
        /// Nullable, so the CultureID condition starts out null when never assigned.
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
        /// Base data is written first, then each condition under a key that matches its
        /// ConditionField value.
        /// </summary>
        protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
        {
            base.nn_SaveQueryData(serInfo);
            serInfo.SetValue("Application", this, _fld__Application, _fld__Application, typeof(string));
            serInfo.SetValue("Modifier", this, _fld__Modifier, _fld__Modifier, typeof(string));
            // ID and CultureID pass through their attribute's ValueToDS conversion, while the
            // string conditions are handed over unchanged.
            serInfo.SetValue("ID", this, GuidValueAttribute.ValueToDS(_fld__ID), GuidValueAttribute.ValueToDS(_fld__ID), typeof(Guid));
            serInfo.SetValue("CultureID", this, IntegerValueAttribute.ValueToDS(_fld__CultureID), IntegerValueAttribute.ValueToDS(_fld__CultureID), typeof(int));
        }

        /// <summary>
        /// Every argument is assigned before LoadAll runs. Because p__CultureID is a plain int,
        /// CultureID is never null on this path; GetResults(app, mod, id, 5) loads with CultureID
        /// equal to 5.
        /// </summary>
        public static LastVersion GetResults(string p__Application, string p__Modifier, Guid p__ID, int p__CultureID)
        {
            LastVersion res = new LastVersion();
            res.Application = p__Application;
            res.Modifier = p__Modifier;
            res.ID = p__ID;
            res.CultureID = p__CultureID;
            res.LoadAll();
            return res;
        }
    }

    /// <summary>
    /// ToolboxItem(false) keeps the query class itself out of the toolbox. This entry shows up
    /// there instead, and ActualType names LastVersion as the type it represents.
    /// </summary>
    [ToolboxItem(typeof(QueryToolBoxItem))]
    public class LastVersion_TB : Query
    {
        public override Type ActualType()
        {
            return typeof(LastVersion);
        }

        public LastVersion_TB()
        {
        }
    }
}
