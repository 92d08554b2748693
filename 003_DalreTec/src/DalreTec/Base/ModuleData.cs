/*
 * Holds the fixed list of application modules, pairing each ModuleId with its display text from
 * Res.Term and the name of its database table.
 */
using System.Collections.Generic;

namespace DalreTec.Base;
    public readonly record struct ModuleData(ModuleId Id, string Name, string TableName);
    
    public static class ModuleDataList
    {

        public static readonly ModuleData[] Items = new[]
        {
            new ModuleData(ModuleId.miParts, Res.Term.Item, "parts"),
            new ModuleData(ModuleId.miCompanies, Res.Term.Companies, "companies"),
            new ModuleData(ModuleId.miContacts, Res.Term.Contacts, "contacts"),
            new ModuleData(ModuleId.miIssues, Res.Term.Complaints, "issues"),
            new ModuleData(ModuleId.miProcesses, Res.Term.Processes, "processes"),
            new ModuleData(ModuleId.miDispatches, Res.Term.Shipping, "dispatches"),
            new ModuleData(ModuleId.miInvoices, Res.Term.Invoices, "invoices"),
            new ModuleData(ModuleId.miReleases, Res.Term.Release, "releases"),
            new ModuleData(ModuleId.miOrders, Res.Term.Orders, "orders"),
        };

        /// <summary>
        /// Appends one name/id pair per entry without clearing the list first, and returns the
        /// number of entries added, not the list's new size: a list that already holds 2 pairs ends
        /// with 11, and the method returns 9.
        /// </summary>
        public static int GetModuleList(List<KeyValuePair<string, ModuleId>> list)
        {
            foreach (var item in Items)
            {
                list.Add(new KeyValuePair<string, ModuleId>(item.Name, item.Id));
            }
            return Items.Length;
        }
    }
