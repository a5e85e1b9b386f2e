/*
 * Declares the WCF service contract through which clients find a running game's RAG widgets, take
 * bank references, press buttons and read or write widget values by type. Almost every operation
 * comes in two forms, one taking a widget path and one taking a numeric widget id. Because WCF
 * needs operation names to be unique within a contract, each id overload carries an explicit Name
 * with a "ById" suffix. The methods are independent calls, and nothing in the contract itself
 * requires an order between them.
 */
using System;
using System.ServiceModel;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Math;
using LORVIVIO.Rag.Contracts.Data;

namespace LORVIVIO.Rag.Contracts.Services
{
    /// <summary>
    /// A game's RAG widgets: look-up, bank references, buttons, and reading and writing values.
    /// Widgets are named by path (the group names and the widget name separated with '/'s) or by
    /// id; the id overloads travel as operations of their own, named with a "ById" suffix.
    /// </summary>
    [ServiceContract]
    public interface IWidgetService
    {
        /// <summary>
        /// With no Name given, the operation is published under the method name, so the path form
        /// of each pair owns the plain name.
        /// </summary>
        [OperationContract]
        bool WidgetExists(String widgetPath);

        /// <summary>
        /// The explicit Name is what makes this overload legal in WCF; renaming it changes the
        /// operation that existing clients bind to.
        /// </summary>
        [OperationContract(Name = "WidgetExistsById")]
        bool WidgetExists(UInt32 widgetId);

        /// <summary>
        /// Together with GetWidgetPath, this converts between the two ways of naming a widget, so
        /// callers can resolve a path once and then use the ById operations.
        /// </summary>
        [OperationContract]
        UInt32 GetWidgetId(String widgetPath);

        [OperationContract]
        String GetWidgetPath(UInt32 widgetId);

        /// <summary>
        /// Bank references come in add and remove pairs, by path or by id, and both forms are
        /// separate operations on the wire.
        /// </summary>
        [OperationContract]
        void AddBankReference(String bankPath);

        [OperationContract(Name = "AddBankReferenceById")]
        void AddBankReference(UInt32 widgetId);

        [OperationContract]
        void RemoveBankReference(String bankPath);

        [OperationContract(Name = "RemoveBankReferenceById")]
        void RemoveBankReference(UInt32 widgetId);

        /// <summary>
        /// The timeout is passed as a plain unsigned number, and the contract does not state its
        /// unit.
        /// </summary>
        [OperationContract]
        void SendSyncCommand(UInt32 timeout);

        /// <summary>
        /// Void operations are not marked IsOneWay, so they stay request-reply: the caller waits
        /// for the service to finish and can receive its faults.
        /// </summary>
        [OperationContract]
        void PressButton(String widgetPath);

        [OperationContract(Name = "PressButtonById")]
        void PressButton(UInt32 widgetId);

        /// <summary>
        /// VCRButton is a data type from the contracts' data namespace, so it has to be
        /// serializable for this operation to work.
        /// </summary>
        [OperationContract]
        void PressVCRButton(String widgetPath, VCRButton button);

        [OperationContract(Name = "PressVCRButtonById")]
        void PressVCRButton(UInt32 widgetId, VCRButton button);

        [OperationContract]
        bool ReadBoolWidget(String widgetPath);

        [OperationContract(Name = "ReadBoolWidgetById")]
        bool ReadBoolWidget(UInt32 widgetId);

        [OperationContract]
        Colour ReadColourWidget(String widgetPath);

        [OperationContract(Name = "ReadColourWidgetById")]
        Colour ReadColourWidget(UInt32 widgetId);

        [OperationContract]
        float ReadFloatWidget(String widgetPath);

        [OperationContract(Name = "ReadFloatWidgetById")]
        float ReadFloatWidget(UInt32 widgetId);

        /// <summary>
        /// Returns the limits as a Range&lt;float&gt; from the base collections library, not the
        /// widget's current value.
        /// </summary>
        [OperationContract]
        Range<float> ReadFloatWidgetLimits(String widgetPath);

        [OperationContract(Name = "ReadFloatWidgetLimitsById")]
        Range<float> ReadFloatWidgetLimits(UInt32 widgetId);

        [OperationContract]
        int ReadIntWidget(String widgetPath);

        [OperationContract(Name = "ReadIntWidgetById")]
        int ReadIntWidget(UInt32 widgetId);

        [OperationContract]
        String ReadStringWidget(String widgetPath);

        [OperationContract(Name = "ReadStringWidgetById")]
        String ReadStringWidget(UInt32 widgetId);

        [OperationContract]
        Vector2f ReadVector2Widget(String widgetPath);

        [OperationContract(Name = "ReadVector2WidgetById")]
        Vector2f ReadVector2Widget(UInt32 widgetId);

        [OperationContract]
        Vector3f ReadVector3Widget(String widgetPath);

        [OperationContract(Name = "ReadVector3WidgetById")]
        Vector3f ReadVector3Widget(UInt32 widgetId);

        [OperationContract]
        Vector4f ReadVector4Widget(String widgetPath);

        [OperationContract(Name = "ReadVector4WidgetById")]
        Vector4f ReadVector4Widget(UInt32 widgetId);

        [OperationContract]
        Matrix33f ReadMatrix33Widget(String widgetPath);

        [OperationContract(Name = "ReadMatrix33WidgetById")]
        Matrix33f ReadMatrix33Widget(UInt32 widgetId);

        [OperationContract]
        Matrix34f ReadMatrix34Widget(String widgetPath);

        [OperationContract(Name = "ReadMatrix34WidgetById")]
        Matrix34f ReadMatrix34Widget(UInt32 widgetId);

        [OperationContract]
        Matrix44f ReadMatrix44Widget(String widgetPath);

        [OperationContract(Name = "ReadMatrix44WidgetById")]
        Matrix44f ReadMatrix44Widget(UInt32 widgetId);

        /// <summary>
        /// Byte[] values cross the wire as one serialized array, so large data widgets travel in a
        /// single message.
        /// </summary>
        [OperationContract]
        Byte[] ReadDataWidget(String widgetPath);

        [OperationContract(Name = "ReadDataWidgetById")]
        Byte[] ReadDataWidget(UInt32 widgetId);

        /// <summary>
        /// Returns the combo box's item names as a plain array.
        /// </summary>
        [OperationContract]
        String[] GetComboBoxItems(String widgetPath);

        [OperationContract(Name = "GetComboBoxItemsById")]
        String[] GetComboBoxItems(UInt32 widgetId);

        /// <summary>
        /// Returns the names of a group's children.
        /// </summary>
        [OperationContract]
        String[] GetGroupChildNames(String widgetPath);

        [OperationContract(Name = "GetGroupChildNamesById")]
        String[] GetGroupChildNames(UInt32 widgetId);

        /// <summary>
        /// Each Write operation mirrors a Read operation of the same value type, with the same path
        /// and id pair.
        /// </summary>
        [OperationContract]
        void WriteBoolWidget(String widgetPath, bool value);

        [OperationContract(Name = "WriteBoolWidgetById")]
        void WriteBoolWidget(UInt32 widgetId, bool value);

        /// <summary>
        /// Colour, the vector types and the matrix types are shared with the Read operations, so a
        /// value that is read can be written back unchanged.
        /// </summary>
        [OperationContract]
        void WriteColourWidget(String widgetPath, Colour value);

        [OperationContract(Name = "WriteColourWidgetById")]
        void WriteColourWidget(UInt32 widgetId, Colour value);

        [OperationContract]
        void WriteFloatWidget(String widgetPath, float value);

        [OperationContract(Name = "WriteFloatWidgetById")]
        void WriteFloatWidget(UInt32 widgetId, float value);

        [OperationContract]
        void WriteIntWidget(String widgetPath, int value);

        [OperationContract(Name = "WriteIntWidgetById")]
        void WriteIntWidget(UInt32 widgetId, int value);

        [OperationContract]
        void WriteStringWidget(String widgetPath, String value);

        [OperationContract(Name = "WriteStringWidgetById")]
        void WriteStringWidget(UInt32 widgetId, String value);

        [OperationContract]
        void WriteVector2Widget(String widgetPath, Vector2f value);

        [OperationContract(Name = "WriteVector2WidgetById")]
        void WriteVector2Widget(UInt32 widgetId, Vector2f value);

        [OperationContract]
        void WriteVector3Widget(String widgetPath, Vector3f value);

        [OperationContract(Name = "WriteVector3WidgetById")]
        void WriteVector3Widget(UInt32 widgetId, Vector3f value);

        [OperationContract]
        void WriteVector4Widget(String widgetPath, Vector4f value);

        [OperationContract(Name = "WriteVector4WidgetById")]
        void WriteVector4Widget(UInt32 widgetId, Vector4f value);

        [OperationContract]
        void WriteMatrix33Widget(String widgetPath, Matrix33f value);

        [OperationContract(Name = "WriteMatrix33WidgetById")]
        void WriteMatrix33Widget(UInt32 widgetId, Matrix33f value);

        [OperationContract]
        void WriteMatrix34Widget(String widgetPath, Matrix34f value);

        [OperationContract(Name = "WriteMatrix34WidgetById")]
        void WriteMatrix34Widget(UInt32 widgetId, Matrix34f value);

        [OperationContract]
        void WriteMatrix44Widget(String widgetPath, Matrix44f value);

        [OperationContract(Name = "WriteMatrix44WidgetById")]
        void WriteMatrix44Widget(UInt32 widgetId, Matrix44f value);

        /// <summary>
        /// Pairs with ReadDataWidget, taking the whole byte array in one call.
        /// </summary>
        [OperationContract]
        void WriteDataWidget(String widgetPath, Byte[] value);

        [OperationContract(Name = "WriteDataWidgetById")]
        void WriteDataWidget(UInt32 widgetId, Byte[] value);
    } // IWidgetService

} // LORVIVIO.Rag.Contracts.Services namespace
