/*
 * Records undo entries for authored entities. Each entry is keyed by AuthoredId, a caller-chosen
 * index, and the block height current when it was made, stored in DeletedHeight. The Do overloads
 * set a property through reflection and log its old value in the column that matches its type,
 * while Added logs an insertion. UndoAll loads the entries for one entity, index and the current
 * block height, and replays them through Undo in reverse of load order. It then saves the entity
 * unless one of the entries was an insertion, since that entry destroys the entity. Entries made
 * at an earlier block height are never undone by UndoAll.
 */
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Treatfighter.Interfaces;

[Table(@"UndoLogs")]
public class UndoLog : AutoIncrementedTable
{
    public Guid AuthoredId { get; set; }
    public string Property { get; set; }
    public int Index { get; set; }

    /// <summary>
    /// One value column per supported type. A row fills only the column matching the overload that
    /// made it; the others keep their defaults.
    /// </summary>
    public int Integer { get; set; }
    public string String { get; set; }
    public Guid Guid { get; set; }
    public decimal Decimal { get; set; }
    public bool Bool { get; set; }
    public float Float { get; set; }
    
    public bool WasAdded { get; set; }

    public UndoLog() { }
    /// <summary>
    /// DeletedHeight takes the current block height, which UndoAll later matches against.
    /// </summary>
    public UndoLog(IAuthored item, string property, int value, int index)
    {
        AuthoredId = item.AuthoredId;
        Property = property;
        DeletedHeight = Chimaera.CurrentBlockHeight;
        Integer = value;
        Index = index;
    }

    public UndoLog(IAuthored item, string property, string value, int index)
    {
        AuthoredId = item.AuthoredId;
        Property = property;
        DeletedHeight = Chimaera.CurrentBlockHeight;
        String = value;
        Index = index;
    }

    public UndoLog(IAuthored item, string property, Guid value, int index)
    {
        AuthoredId = item.AuthoredId;
        Property = property;
        DeletedHeight = Chimaera.CurrentBlockHeight;
        Guid = value;
        Index = index;
    }

    public UndoLog(IAuthored item, string property, bool value, int index)
    {
        AuthoredId = item.AuthoredId;
        Property = property;
        DeletedHeight = Chimaera.CurrentBlockHeight;
        Bool = value;
        Index = index;
    }

    public UndoLog(IAuthored item, string property, decimal value, int index)
    {
        AuthoredId = item.AuthoredId;
        Property = property;
        DeletedHeight = Chimaera.CurrentBlockHeight;
        Decimal = value;
        Index = index;
    }

    public UndoLog(IAuthored item, string property, float value, int index)
    {
        AuthoredId = item.AuthoredId;
        Property = property;
        DeletedHeight = Chimaera.CurrentBlockHeight;
        Float = value;
        Index = index;
    }

    /// <summary>
    /// Leaves Property unset. It is used for insertion entries, which Undo handles without reading
    /// any value column.
    /// </summary>
    public UndoLog(IAuthored item, int index)
    {
        AuthoredId = item.AuthoredId;
        DeletedHeight = Chimaera.CurrentBlockHeight;
        Index = index;
    }

    public static UndoLog Added(IAuthored item, int index)
    {
        var l = new UndoLog(item, index) { WasAdded = true };
        l.Insert();
        return l;
    }

    /// <summary>
    /// Throws if no property has that name or if its value is not of this overload's type. Equal
    /// values return early with no entry; otherwise the item changes only in memory, so the caller
    /// must save it.
    /// </summary>
    public static void Do(IAuthored item, string property, int newValue, int index)
    {
        var prop = item.GetType().GetProperty(property);
        var oldValue = (int)prop.GetValue(item, null);
        if (oldValue == newValue) return;
        prop.SetValue(item, newValue, null);
        new UndoLog(item, property, oldValue, index).Insert();
    }

    /// <summary>
    /// Strings compare by value, so two nulls count as equal and log nothing.
    /// </summary>
    public static void Do(IAuthored item, string property, string newValue, int index)
    {
        var prop = item.GetType().GetProperty(property);
        var oldValue = (string)prop.GetValue(item, null);
        if (oldValue == newValue) return;
        prop.SetValue(item, newValue, null);
        new UndoLog(item, property, oldValue, index).Insert();
    }

    public static void Do(IAuthored item, string property, Guid newValue, int index)
    {
        var prop = item.GetType().GetProperty(property);
        var oldValue = (Guid)prop.GetValue(item, null);
        if (oldValue == newValue) return;
        prop.SetValue(item, newValue, null);
        new UndoLog(item, property, oldValue, index).Insert();
    }

    public static void Do(IAuthored item, string property, bool newValue, int index)
    {
        var prop = item.GetType().GetProperty(property);
        var oldValue = (bool)prop.GetValue(item, null);
        if (oldValue == newValue) return;
        prop.SetValue(item, newValue, null);
        new UndoLog(item, property, oldValue, index).Insert();
    }

    public static void Do(IAuthored item, string property, decimal newValue, int index)
    {
        var prop = item.GetType().GetProperty(property);
        var oldValue = (decimal)prop.GetValue(item, null);
        if (oldValue == newValue) return;
        prop.SetValue(item, newValue, null);
        new UndoLog(item, property, oldValue, index).Insert();
    }

    public static void Do(IAuthored item, string property, float newValue, int index)
    {
        var prop = item.GetType().GetProperty(property);
        var oldValue = (float)prop.GetValue(item, null);
        if (oldValue == newValue) return;
        prop.SetValue(item, newValue, null);
        new UndoLog(item, property, oldValue, index).Insert();
    }

    /// <summary>
    /// Each entry undoes once, because it destroys itself after use. An insertion entry also
    /// destroys the item, and any exception there is logged rather than thrown.
    /// </summary>
    public void Undo<T>(T item)
        where T : AutoIncrementedTable, IAuthored, IStorable, new()
    {
        if (WasAdded)
        {
            try
            {
                item.Destroy();
                this.Destroy();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
        else
        {
            // The current value's runtime type picks which stored field to write back. Enums go
            // through Integer, which matches Do being called with the enum cast to int. A null
            // string is recognised by the property's declared type.
            var prop = item.GetType().GetProperty(Property);
            var value = prop.GetValue(item, null);
            if (value is int)
                prop.SetValue(item, Integer, null);
            else if (value is string || prop.PropertyType == typeof(string))
                prop.SetValue(item, String, null);
            else if (value is Guid)
                prop.SetValue(item, Guid, null);
            else if (value is bool)
                prop.SetValue(item, Bool, null);
            else if (value is decimal)
                prop.SetValue(item, Decimal, null);
            else if (value is float)
                prop.SetValue(item, Float, null);
            else if (value is Enum)
                prop.SetValue(item, Integer, null);
            // The restored value exists only in memory at this point; UndoAll saves it.
            this.Destroy();
        }
    }

    public static void UndoAll<T>(T item, int index)
        where T : AutoIncrementedTable, IAuthored, IStorable, new()
    {
        IEnumerable<UndoLog> logs = StorageService.Load<UndoLog>(
            l => l.AuthoredId == item.AuthoredId
            && l.DeletedHeight == Chimaera.CurrentBlockHeight
            && l.Index == index, true);

        // If Load returns rows in insertion order, the newest change is undone first. For example,
        // changing Name from "A" to "B" and then to "C" logs "A" then "B"; the reversed replay
        // applies "B" and then "A", ending at "A".
        logs.Reverse().ForEach(l => l.Undo<T>(item));

        // An insertion entry has already destroyed the item, so saving is skipped.
        if (!logs.Any(u => u.WasAdded))
            (item as IStorable).Save();
    }


    /// <summary>
    /// Finds the entity by AuthoredId and then undoes it as the overload above does.
    /// </summary>
    public static void UndoAll<T>(Guid authoredId, int index)
        where T : AutoIncrementedTable, IAuthored, IStorable, new()
    {
        var item = StorageService.Single<T>(t => t.AuthoredId == authoredId);

        UndoAll<T>(item, index);
    }
}
