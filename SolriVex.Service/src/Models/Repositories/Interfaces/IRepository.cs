using System.Collections.Generic;

namespace SolriVex.Service.Models.Repositories.Interfaces
{
    public interface IRepositoryGet<TModel, TId>
    {
        TModel Get(TId id);
    }

    public interface IRepositoryAdd<TModel, TId>
    {
        TId Add(TModel newValue, string userId);
    }

    public interface IRepositoryDelete<TId>
    {
        void Delete(TId id, string userId);
    }

    public interface IRepositoryDataConverter<TModel, TRow>
    {
        List<TModel> ConvertDataRowsToModel(IEnumerable<TRow> rows);

        void UpdateDataRow(TModel model, TRow row);
    }
}
