using System;

namespace DataModelAbstraction
{
  /// <summary>
  /// A patient as the store holds it.
  /// </summary>
  public interface IPatientDMA
  {
    long DbID { get; }

    string ID { get; }

    string Name { get; }

    DateTime? DisplayDateTime { get; }
  }

  /// <summary>
  /// The data model as the store holds it.
  /// </summary>
  public interface IDataModelAbstraction
  {
  }
}
