/*
 * Shared helpers that make writing to the EWS server idempotent across runs. Folder and value
 * items are found by an alternate id built as the parent's id, a slash, then a suffix. Each call
 * either updates the matching item or creates it.
 */
using Ews.Common;
using Mongoose.Ews.Server.Data;
using System.Linq;

namespace BRARETIA.SmartConnector.EnlightedEMExtension.Processor 
{
    public static class EwsHelperMethods
    {
        /// <summary>
        /// The parent must not be null, since its AlternateId builds the key; for example parent
        /// "Company-7" and altName "Campus-3" give "Company-7/Campus-3".
        /// </summary>
        public static EwsContainerItem CreateFolderIfNotExists(EwsServerDataAdapter adapter, EwsContainerItem parentFolder, string name, string altName)
        {
            string altId = parentFolder.AlternateId + "/" + altName;
            var folder = adapter.ContainerItems.FirstOrDefault(x => x.AlternateId == altId);

            if (folder == null)
            {
                // The display name is also used as the new folder's description.
                return adapter.AddContainerItem(altId, name, name, EwsContainerTypeEnum.Folder, parentFolder);
            }

            // An existing folder is renamed on every call, so name changes at the source carry
            // over; its description stays as first set.
            adapter.ModifyContainerItemName(altId, name);
            return folder;
        }

        /// <summary>
        /// The key is the folder id plus the item name, such as ".../Area-4/Name". The valueType
        /// applies only when the item is created; an existing item keeps its type and only gets a
        /// new unit and value.
        /// </summary>
        public static EwsValueItem AddOrUpdateValueItem(EwsServerDataAdapter adapter, EwsContainerItem folder, EwsValueTypeEnum valueType, string name, dynamic value, string unit)
        {
            string altId = folder.AlternateId + "/" + name;
            var valueItem = adapter.ValueItems.FirstOrDefault(x => x.AlternateId == altId);

            if (valueItem != null)
            {
                adapter.ModifyValueItemUnit(valueItem, unit);
                return adapter.ModifyValueItemValue(valueItem, value);
            }
            else
            {
                // New items are created read-only, not forceable and in Good state, with the value
                // set in a second call.
                valueItem = adapter.AddValueItem(altId, name, name, valueType, EwsValueWriteableEnum.ReadOnly, EwsValueForceableEnum.NotForceable, EwsValueStateEnum.Good, unit, folder);
                adapter.ModifyValueItemValue(valueItem, value);
                return valueItem;
            }
        }
    }
}
