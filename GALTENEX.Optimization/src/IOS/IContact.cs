using System;
using System.Collections;
using System.Collections.Generic;

namespace GALTENEX.Optimization.IOS
{
    public interface IIntIdKeyDataItem
    {
        int Id { get; set; }
    }

    public interface IAccount
    {
    }

    public interface IContact
    {
        int Id { get; }
        int AccountId { get; set; }
        string ExIdentify { get; set; }
        string guid { get; set; }
        String GivenName { get; set; }
        String MiddleName { get; set; }
        String FamilyName { get; set; }
        IContactGroupPropertyList Groups { get; }
        IContactNormalPropertyList Emails { get; }
        IContactNormalPropertyList PhoneNumbers { get; }
        IContactIMPropertyList IMAddresses { get; }
        IContactAddressPropertyList Addresses { get; }
        IContactOrganizationPropertyList Organizations { get; }
        IContactNormalPropertyList Websites { get; }
        IContactStringPropertyList NickNames { get; }
        IContactStringPropertyList Notes { get; }
        IContactDatePropertyList Dates { get; }
        IContactNormalPropertyList Sips { get; }
    }

    public interface IContactProperty
    {
        int Id { get; }
    }

    public interface INamedProperty : IContactProperty
    {
        string Name { get; set; }
    }

    public interface IContactNormalProperty : INamedProperty
    {
        string Value { get; set; }
    }

    public interface IContactIMProperty : IContactNormalProperty
    {
    }

    public interface IAddressProperty : INamedProperty
    {
    }

    public interface IOrganizationProperty : INamedProperty
    {
    }

    public interface IContactDateProperty : INamedProperty
    {
    }

    public interface IContactStringProperty : IContactProperty
    {
    }

    public interface IContactGroupProperty : IContactProperty
    {
    }

    public interface IContactPropertyList<TI> : IList<TI>, IEnumerable
    {
        TI Add();
        TI Find(int id);
    }

    public interface INamedPropertyList<TI> : IContactPropertyList<TI>
    {
        TI Add(string name);
        TI Add(int labelId);
    }

    public interface IContactGroupPropertyList : IContactPropertyList<IContactGroupProperty>
    {
    }

    public interface IContactNormalPropertyList : INamedPropertyList<IContactNormalProperty>
    {
    }

    public interface IContactIMPropertyList : INamedPropertyList<IContactIMProperty>
    {
    }

    public interface IContactAddressPropertyList : INamedPropertyList<IAddressProperty>
    {
    }

    public interface IContactStringPropertyList : IContactPropertyList<IContactStringProperty>
    {
    }

    public interface IContactOrganizationPropertyList : INamedPropertyList<IOrganizationProperty>
    {
    }

    public interface IContactDatePropertyList : INamedPropertyList<IContactDateProperty>
    {
    }

    public interface IContactList : IList<IContact>
    {
        IContact Find(int id);
    }

    public interface IContactGroup
    {
        String Name { get; set; }
    }

    public interface IContactGroupList : IList<IContactGroup>
    {
        IContactGroup Find(string name);
        IContactGroup Find(int id);
    }

    public interface IContactAccount
    {
        string Name { get; set; }
        AccountKind Kind { get; set; }
    }

    public interface IContactAccountList : IList<IContactAccount>
    {
    }

    public interface IContactPropertyLabel
    {
        int Id { get; }
        string Name { get; }
        string LabelName { get; }
        PropertyLabelType LabelType { get; }
        PropertyLabelKind Kind { get; }
    }

    public interface IContactPropertyLabelList : IList<IContactPropertyLabel>
    {
        IContactPropertyLabel Add(int id, String labelName, String dispName, PropertyLabelType labelType, PropertyLabelKind kind);
    }
}
