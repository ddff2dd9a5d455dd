/*
 * Wraps a ProductHeader and its loosely typed data value in a form whose value member has a
 * concrete type that protobuf can serialize. The constructor stores the header and passes the data
 * to SetData. SetData checks the runtime type against a fixed list and picks a typed wrapper:
 * ProductHeaderValue<string> for strings and ProductHeaderStructValue<T> for every other listed
 * type. A type not on the list throws FormatException. Implicit conversions go both ways with
 * ProductHeaderData: toward the surrogate through the constructor, and back by unwrapping Data
 * with GetObject, with null mapping to null in both directions.
 */
using System;

using DorroVik.Data;
using ProtoBuf;

using DorroVik.Log.Quantities;

namespace DorroVik.Log
{
    /// <summary>
    /// Classe criada para ser usada na serialização do cache
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class ProductHeaderDataSurrogate
    {
        /// <summary>
        /// Because SkipConstructor is set on the contract, protobuf fills Header and Data directly
        /// when deserializing and does not run this constructor or SetData.
        /// </summary>
        public ProductHeaderDataSurrogate(ProductHeader header, object data)
        {
            this.Header = header;
            // SetData either assigns Data or throws, so a surrogate built here never has a null
            // Data.
            this.SetData(data);
        }

        /// <summary>
        /// Get or Set the Header
        /// </summary>
        [ProtoMember(1)]
        public ProductHeader Header { get; private set; }
        /// <summary>
        /// Get or Set the Data
        /// </summary>
        [ProtoMember(2)]
        public IProductHeaderValue Data { get; private set; }

        /// <summary>
        /// Implit operator from: IProductHeadeDataSurrogate to: ProductHeaderData
        /// </summary>
        /// <param name="surrogate"></param>
        public static implicit operator ProductHeaderData(ProductHeaderDataSurrogate surrogate)
        {
            // A null surrogate converts to a null ProductHeaderData instead of throwing, so
            // callers can convert a missing cache entry without checking first.
            if (surrogate != null)
            {
                // GetObject returns the wrapped value as object, boxing struct values again, so
                // ProductHeaderData gets back the same runtime type that SetData matched. For
                // example, an int 42 goes in as ProductHeaderStructValue<int> and comes back out
                // as a boxed int 42.
                return new ProductHeaderData(surrogate.Header, surrogate.Data.GetObject());
            }
            return null;
        }

        /// <summary>
        /// operator convert to  ProductHeaderDataSurrogate
        /// </summary>
        /// <param name="phd"></param>
        /// <returns></returns>
        public static implicit operator ProductHeaderDataSurrogate(ProductHeaderData phd)
        {
            if (phd != null)
            {
                // The conversion goes through the constructor, so a phd.Data of an unlisted type,
                // or a null one, throws FormatException at the point of the implicit conversion.
                return new ProductHeaderDataSurrogate(phd.Header, phd.Data);
            }
            return null;
        }

        /// <summary>
        /// Set data type
        /// </summary>
        /// <param name="data">data in object</param>
        private void SetData(object data)
        {
            // Each check compares the exact runtime type of the value. A long or a double does not
            // match the int or float branch and ends up at the exception.
            if (data is string)
            {
                // Strings need the class-constrained wrapper because ProductHeaderStructValue<T>
                // only accepts value types.
                Data = new ProductHeaderValue<string>() { Value = data as string };
            }
            else if (data is int)
            {
                // The struct wrapper keeps the value with its own type (Value is declared as T),
                // so protobuf writes a typed field rather than an untyped object.
                Data = new ProductHeaderStructValue<int>() { Value = (int)data };
            }
            else if (data is float)
            {
                Data = new ProductHeaderStructValue<float>() { Value = (float)data };
            }
            else if (data is DateTime)
            {
                Data = new ProductHeaderStructValue<DateTime>() { Value = (DateTime)data };
            }
            else if (data is short)
            {
                Data = new ProductHeaderStructValue<short>() { Value = (short)data };
            }
            else if (data is Quantities.Quantities.NeutralCurrent)
            {
                // Each Quantities type gets its own closed ProductHeaderStructValue<T>. A new
                // value type that must survive caching therefore needs its own branch in this
                // chain.
                Data = new ProductHeaderStructValue<Quantities.Quantities.NeutralCurrent>() { Value = (Quantities.Quantities.NeutralCurrent)data };
            }
            else if (data is Quantities.Quantities.THDCalcMode)
            {
                Data = new ProductHeaderStructValue<Quantities.Quantities.THDCalcMode>() { Value = (Quantities.Quantities.THDCalcMode)data };
            }
            else if (data is Quantities.Quantities.Trigger)
            {
                Data = new ProductHeaderStructValue<Quantities.Quantities.Trigger>() { Value = (Quantities.Quantities.Trigger)data };
            }
            else if (data is Quantities.Quantities.DisturbanceMode)
            {
                Data = new ProductHeaderStructValue<Quantities.Quantities.DisturbanceMode>() { Value = (Quantities.Quantities.DisturbanceMode)data };
            }
            else if (data is Quantities.Quantities.FlickerSystem)
            {
                Data = new ProductHeaderStructValue<Quantities.Quantities.FlickerSystem>() { Value = (Quantities.Quantities.FlickerSystem)data };
            }
            else if (data is Quantities.Quantities.HarmonicGroupMode)
            {
                Data = new ProductHeaderStructValue<Quantities.Quantities.HarmonicGroupMode>() { Value = (Quantities.Quantities.HarmonicGroupMode)data };
            }
            else if (data is Quantities.Quantities.PowerSumMode)
            {
                Data = new ProductHeaderStructValue<Quantities.Quantities.PowerSumMode>() { Value = (Quantities.Quantities.PowerSumMode)data };
            }
            else if (data is Quantities.Quantities.InvertMode)
            {
                Data = new ProductHeaderStructValue<Quantities.Quantities.InvertMode>() { Value = (Quantities.Quantities.InvertMode)data };
            }
            else if (data is Quantities.Quantities.NominalFrequency)
            {
                Data = new ProductHeaderStructValue<Quantities.Quantities.NominalFrequency>() { Value = (Quantities.Quantities.NominalFrequency)data };
            }
            else if (data is Quantities.Quantities.Marking)
            {
                Data = new ProductHeaderStructValue<Quantities.Quantities.Marking>() { Value = (Quantities.Quantities.Marking)data };
            }
            else if (data is Quantities.Quantities.SysConn)
            {
                Data = new ProductHeaderStructValue<Quantities.Quantities.SysConn>() { Value = (Quantities.Quantities.SysConn)data };
            }
            else if (data is Quantities.Quantities.SysConn6f)
            {
                Data = new ProductHeaderStructValue<Quantities.Quantities.SysConn6f>() { Value = (Quantities.Quantities.SysConn6f)data };
            }
            else if (data is Quantities.Quantities.SupportedTimeZones)
            {
                Data = new ProductHeaderStructValue<Quantities.Quantities.SupportedTimeZones>() { Value = (Quantities.Quantities.SupportedTimeZones)data };
            }
            else if (data is Quantities.Quantities.DemandInterval)
            {
                Data = new ProductHeaderStructValue<Quantities.Quantities.DemandInterval>() { Value = (Quantities.Quantities.DemandInterval)data };
            }
            else if (data is Quantities.Quantities.StartMode)
            {
                Data = new ProductHeaderStructValue<Quantities.Quantities.StartMode>() { Value = (Quantities.Quantities.StartMode)data };
            }
            else if (data is Quantities.Quantities.StopMode)
            {
                Data = new ProductHeaderStructValue<Quantities.Quantities.StopMode>() { Value = (Quantities.Quantities.StopMode)data };
            }
            else if (data is Quantities.Quantities.CountOnlyValid)
            {
                Data = new ProductHeaderStructValue<Quantities.Quantities.CountOnlyValid>() { Value = (Quantities.Quantities.CountOnlyValid)data };
            }
            else if (data is Quantities.Quantities.AreaMaxSize)
            {
                Data = new ProductHeaderStructValue<Quantities.Quantities.AreaMaxSize>() { Value = (Quantities.Quantities.AreaMaxSize)data };
            }
            else if (data is Quantities.Quantities.MemFullAct)
            {
                Data = new ProductHeaderStructValue<Quantities.Quantities.MemFullAct>() { Value = (Quantities.Quantities.MemFullAct)data };
            }
            else if (data is Quantities.Quantities.SamplesRate)
            {
                Data = new ProductHeaderStructValue<Quantities.Quantities.SamplesRate>() { Value = (Quantities.Quantities.SamplesRate)data };
            }
            else
            {
                // This branch is also reached when data is null, because null matches none of the
                // is checks above.
                throw new FormatException("Product Header type not found");
            }
        }

    }
}
