/*
 * Holds one workflow markup document as a string constant. Its root is a WorkflowIntegrator named
 * Imaging, with MessageRequest and MessageResponse properties. A ReceiveActivity for
 * ProcessMessage binds the incoming message to MessageRequest and returns MessageResponse. Inside
 * it, an IfElseActivity picks one of three branches. GetDocumentByKey runs xslPreProcessor on the
 * request, sends its output through SendActivity on endpoint TpsImaging, and feeds the reply into
 * xslPostProcessor, whose output becomes MessageResponse. Mex runs WSRT_Mex on the request and
 * response. The last branch has no condition and throws.
 */
using System;
using Microsoft.ManagementConsole;
using System.Windows.Forms;
using System.IO;
using WorkflowDesignerControl;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.Runtime;

namespace ManageableServicesConsole.Views
{
    /// <summary>
    /// Only holds the constant below and has no instance members.
    /// </summary>
    public class TestXoml
    {
        /// <summary>
        /// Attribute values use single quotes, so this verbatim string needs no doubled double
        /// quotes. The data path is MessageRequest, then xslPreProcessor.MessageOutput, then the
        /// send's message, then its return value into xslPostProcessor.MessageInput, then
        /// MessageResponse. The conditions GetDocumentByKey and Mex are referenced by name, so they
        /// are looked up in a separate rules document, such as the one Validate can pass alongside
        /// the markup. ConfigurationName Imaging ties the service to a WCF service configuration
        /// entry of that name. XomlDesignerFormView.Validate would accept this markup only for a
        /// repository service named Imaging.
        /// </summary>
        public const string Imaging = @"
        <ns0:WorkflowIntegrator x:Name='Imaging' MessageResponse='{x:Null}' MessageRequest='{x:Null}' xmlns:ns1='clr-namespace:System.Workflow.Activities;Assembly=System.WorkflowServices, Version=3.5.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/workflow' xmlns:ns2='clr-namespace:WSTransferActivity;Assembly=WSTransferActivity, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' xmlns:p1='http://schemas.microsoft.com/winfx/2006/xaml' xmlns:ns0='clr-namespace:MediatorActivityLibrary;Assembly=ESB.MediatorActivityLibrary, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null'>
	        <ns1:ReceiveActivity.WorkflowServiceAttributes>
		        <ns1:WorkflowServiceAttributes Name='Imaging' ValidateMustUnderstand='False' ConfigurationName='Imaging' />
	        </ns1:ReceiveActivity.WorkflowServiceAttributes>
	        <ns1:ReceiveActivity x:Name='receiveActivity1' CanCreateInstance='True'>
		        <ns1:ReceiveActivity.ServiceOperationInfo>
			        <ns1:TypedOperationInfo Name='ProcessMessage' ContractType='{x:Type p10:IGenericContract}' xmlns:p10='clr-namespace:ESB;Assembly=ESB.Contracts, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null' />
		        </ns1:ReceiveActivity.ServiceOperationInfo>
		        <ns1:ReceiveActivity.ParameterBindings>
			        <WorkflowParameterBinding ParameterName='(ReturnValue)'>
				        <WorkflowParameterBinding.Value>
					        <ActivityBind Name='Imaging' Path='MessageResponse' />
				        </WorkflowParameterBinding.Value>
			        </WorkflowParameterBinding>
			        <WorkflowParameterBinding ParameterName='message'>
				        <WorkflowParameterBinding.Value>
					        <ActivityBind Name='Imaging' Path='MessageRequest' />
				        </WorkflowParameterBinding.Value>
			        </WorkflowParameterBinding>
		        </ns1:ReceiveActivity.ParameterBindings>
		        <IfElseActivity x:Name='Operations'>
			        <IfElseBranchActivity x:Name='GetDocumentByKey'>
				        <IfElseBranchActivity.Condition>
					        <RuleConditionReference ConditionName='GetDocumentByKey' />
				        </IfElseBranchActivity.Condition>
				        <ns0:XslProcessor x:Name='xslPreProcessor' MessageOutputVersion='Soap11' MessageInput='{ActivityBind Imaging,Path=MessageRequest}' MediatorName='preprocessor' MessageOutput='{x:Null}' />
				        <ns1:SendActivity x:Name='sendActivity1'>
					        <ns1:SendActivity.ServiceOperationInfo>
						        <ns1:TypedOperationInfo Name='ProcessMessage' ContractType='{x:Type p16:IGenericContract}' xmlns:p16='clr-namespace:ESB;Assembly=ESB.Contracts, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null' />
					        </ns1:SendActivity.ServiceOperationInfo>
					        <ns1:SendActivity.ParameterBindings>
						        <WorkflowParameterBinding ParameterName='message'>
							        <WorkflowParameterBinding.Value>
								        <ActivityBind Name='xslPreProcessor' Path='MessageOutput' />
							        </WorkflowParameterBinding.Value>
						        </WorkflowParameterBinding>
						        <WorkflowParameterBinding ParameterName='(ReturnValue)'>
							        <WorkflowParameterBinding.Value>
								        <ActivityBind Name='xslPostProcessor' Path='MessageInput' />
							        </WorkflowParameterBinding.Value>
						        </WorkflowParameterBinding>
					        </ns1:SendActivity.ParameterBindings>
					        <ns1:SendActivity.ChannelToken>
						        <ns1:ChannelToken Name='abc' EndpointName='TpsImaging' />
					        </ns1:SendActivity.ChannelToken>
				        </ns1:SendActivity>
				        <ns0:XslProcessor x:Name='xslPostProcessor' MessageOutputVersion='Soap12WSAddressing10' MessageInput='{x:Null}' MediatorName='postprocessor' MessageOutput='{ActivityBind Imaging,Path=MessageResponse}' />
			        </IfElseBranchActivity>
			        <IfElseBranchActivity x:Name='mex'>
				        <IfElseBranchActivity.Condition>
					        <RuleConditionReference ConditionName='Mex' />
				        </IfElseBranchActivity.Condition>
				        <ns2:WSRT_Mex MessageRequest='{ActivityBind Imaging,Path=MessageRequest}' Wsdl='{x:Null}' x:Name='wsrT_Mex1' MessageResponse='{ActivityBind Imaging,Path=MessageResponse}' />
			        </IfElseBranchActivity>
			        <IfElseBranchActivity x:Name='Unsupported'>
				        <ThrowActivity x:Name='Error' FaultType='{x:Type p14:Exception}' xmlns:p14='clr-namespace:System;Assembly=mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089' />
			        </IfElseBranchActivity>
		        </IfElseActivity>
	        </ns1:ReceiveActivity>
        </ns0:WorkflowIntegrator>";
    }
}
