/*
 * Returns category lookups and register category edit state under _dataLock, delegating to
 * builders that assume the lock is held. The parameterless lookup passes the current account ID
 * from user settings, while the overload passes its argument.
 */
namespace LorsaLio.LocalMoney.Features.Data;

public partial class DataService
{
    public CategoryRegisterLookup GetCategoryRegisterLookup()
    {
        lock (_dataLock)
        {
            return BuildCategoryRegisterLookupUnlocked(_userSettingsService.UserSettings.CurrentAccountID);
        }
    }

    public CategoryRegisterLookup GetCategoryRegisterLookup(int excludeAccountID)
    {
        lock (_dataLock)
        {
            return BuildCategoryRegisterLookupUnlocked(excludeAccountID);
        }
    }

    public RegisterCategoryEditState GetRegisterCategoryEditState(Entities.Transaction transaction)
    {
        lock (_dataLock)
        {
            return BuildRegisterCategoryEditStateUnlocked(transaction);
        }
    }
}
