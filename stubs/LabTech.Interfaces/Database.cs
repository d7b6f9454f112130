// Stand-in for the host's SDK (LabTech.Interfaces): database access the host hands to plug-ins.
using System.Collections.Generic;
using System.Data;

namespace LabTech.Interfaces
{
    public interface IQueryParameter
    {
        string Name { get; }
        string Data { get; }
    }

    public class QueryParameter : IQueryParameter
    {
        public QueryParameter(string n, string d)
        {
            Name = n;
            Data = d;
        }

        public string Name { get; }
        public string Data { get; }
    }

    public interface IParameterizedQuery
    {
        string Query { get; set; }
        List<IQueryParameter> Parameters { get; set; }
    }

    public class ParameterizedQuery : IParameterizedQuery
    {
        public string Query { get; set; }
        public List<IQueryParameter> Parameters { get; set; } = new List<IQueryParameter>();
    }

    public interface IDatabaseAccess
    {
        DataSet ParameterizedQuery(IParameterizedQuery q);
        int ParameterizedNonQuery(IParameterizedQuery q);
        string ParameterizedScalarQuery(IParameterizedQuery q);
    }
}
