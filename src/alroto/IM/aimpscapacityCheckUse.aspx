<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.IM.aimpscapacityCheckUse" %>
