<?xml version="1.0" encoding="UTF-8"?>
<ParserSchema xmlns="http://www.rockstargames.com/RageParserSchema">
  <structdef type="MaterialPresetTexMap">
    <string name="Name" type="atString"/>
    <string name="VariableName" type="atString"/>
    <int name="Index"/>
    <string name="Value" type="atString"/>
    <string name="TextureTemplate" type="atString"/>
  </structdef>
  <structdef type="MaterialPresetFloat">
    <string name="Name" type="atString"/>
    <string name="VariableName" type="atString"/>
    <int name="Index"/>
    <float name="Value"/>
  </structdef>
  <structdef type="MaterialPresetInt">
    <string name="Name" type="atString"/>
    <string name="VariableName" type="atString"/>
    <int name="Index"/>
    <int name="Value"/>
  </structdef>
  <structdef type="MaterialPresetVec2">
    <string name="Name" type="atString"/>
    <string name="VariableName" type="atString"/>
    <int name="Index"/>
    <Vector2 name="Value"/>
  </structdef>
  <structdef type="MaterialPresetVec3">
    <string name="Name" type="atString"/>
    <string name="VariableName" type="atString"/>
    <int name="Index"/>
    <Vector3 name="Value"/>
  </structdef>
  <structdef type="MaterialPresetVec4">
    <string name="Name" type="atString"/>
    <string name="VariableName" type="atString"/>
    <int name="Index"/>
    <Vector4 name="Value"/>
  </structdef>
  <structdef type="MaterialPresetProperties">
    <string name="Shader" type="atString"/>
  </structdef>
  <structdef type="MaterialPreset">
    <string name="Parent" type="atString"/>
    <string name="FriendlyName" type="atString"/>
    <array name="TexMaps" type="atArray"><struct type="MaterialPresetTexMap"/></array>
    <array name="Floats" type="atArray"><struct type="MaterialPresetFloat"/></array>
    <array name="Ints" type="atArray"><struct type="MaterialPresetInt"/></array>
    <array name="Vec4s" type="atArray"><struct type="MaterialPresetVec4"/></array>
    <array name="Vec3s" type="atArray"><struct type="MaterialPresetVec3"/></array>
    <array name="Vec2s" type="atArray"><struct type="MaterialPresetVec2"/></array>
    <struct name="Properties" type="MaterialPresetProperties"/>
  </structdef>
</ParserSchema>
