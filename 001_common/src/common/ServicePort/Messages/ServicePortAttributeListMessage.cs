/*
 * Carries the list of attributes one module exposes. A read request with no payload is built from
 * a module id. An incoming reply is decoded byte by byte, each byte being an attribute id resolved
 * against the default registry for the message's object id. The Attributes list feeds both the
 * parsed payload and the text form, which joins attribute names with commas.
 */
using System.Collections.Generic;
using System.Linq;

using common.Utilities;

namespace common.ServicePort.Messages
{
	public class ServicePortAttributeListMessage : ServicePortMessage
	{
		public ServicePortAttributeListMessage( ServicePortAttribute attribute
		                                      , eServicePortOperation operation
		                                      , IEnumerable<byte> payLoad ) : base( attribute, operation, payLoad )
		{
			Attributes = new List<ServicePortAttribute>();
			// Each payload byte is one attribute id, so a reply of n bytes yields n attributes in
			// payload order. An empty payload gives an empty list.
			foreach ( var a in Data )
				Attributes.Add( ServicePortAttributeRegistry.GetAttribute( ServicePortAttributeRegistry.GetDefaultRegistry(), ObjectId, a ) );
		}

		/// <summary>
		/// ObjectId is set to the given module. The list starts empty, because this request has no
		/// payload to parse.
		/// </summary>
		public ServicePortAttributeListMessage( eModuleId moduleId ) : base( moduleId.Get( "SERVICEPORT_ATTRID_LIST_ATTRIBUTES" )
		                                                                   , eServicePortOperation.Read, null )
		{
			ObjectId = moduleId;
			Attributes = new List<ServicePortAttribute>();
		}

		#region Properties

		public List<ServicePortAttribute> Attributes { get; private set; }

	    public override ObservableDictionary<string, object> ParsedPayload
	    {
	        get {
	            return new ObservableDictionary<string, object>
	                      {
	                          { "attribute_ids", Attributes }
	                      };
	        }
	    }

	    protected override string DataAsText
	    {
	        // Uses each attribute's Name, so the text reflects what the registry resolved rather
	        // than the raw byte values.
	        get { return string.Join( ",", Attributes.Select( attr => attr.Name ).ToArray() ); }
	    }

	    #endregion

		#region Constructor

		[ServicePortRegistration]
		public static void Register( ServicePortMessageTypeDictionary knownMessages )
		{
			knownMessages.Add( ServicePortAttribute.ListAttributes, delegate( ServicePortAttribute attribute, eServicePortOperation operation, IEnumerable<byte> load )
			                                                        {
				                                                        return new ServicePortAttributeListMessage( attribute, operation, load );
			                                                        } );
		}

		#endregion
	}
}
