<?xml version="1.0" encoding="UTF-8"?>
<!-- Ambient scanner configuration read by the collision processor (AmbientScan operation). -->
<ParserSchema xmlns="http://www.rockstargames.com/RageParserSchema">
  <enumdef type="eAmbientEvent">
    <enumval name="AMBIENT_EVENT_FLAT_GROUND"/>
    <enumval name="AMBIENT_EVENT_HILLTOP"/>
    <enumval name="AMBIENT_EVENT_SLOPE"/>
  </enumdef>
  <enumdef type="eSearchDefType">
    <enumval name="SearchDef_UseHeightMinimum"/>
    <enumval name="SearchDef_UseHeightMaximum"/>
    <enumval name="SearchDef_UseSlopeMinimum"/>
    <enumval name="SearchDef_UseSlopeMaximum"/>
    <enumval name="SearchDef_UseBoundMaterialIncludes"/>
    <enumval name="SearchDef_UseBoundMaterialExcludes"/>
  </enumdef>
  <enumdef type="eSearchPrecision">
    <enumval name="PRECISION_ACCURATE" value="0"/>
    <enumval name="PRECISION_AVERAGE" value="1"/>
  </enumdef>
  <structdef type="SearchDef">
    <enum name="m_SearchType" type="eSearchDefType"/>
  </structdef>
  <structdef type="SearchDefValue" base="SearchDef">
    <float name="m_MinimumValue"/>
    <float name="m_MaximumValue"/>
    <float name="m_Radius"/>
    <enum name="m_SearchPrecision" type="eSearchPrecision" init="PRECISION_ACCURATE"/>
  </structdef>
  <structdef type="SearchDefMaterial" base="SearchDef">
    <array name="m_MaterialList" type="atArray"><string type="atString"/></array>
    <float name="m_Radius"/>
  </structdef>
  <structdef type="EventSearch">
    <enum name="m_Event" type="eAmbientEvent"/>
    <array name="m_SearchCriteria" type="atArray"><pointer type="SearchDef" policy="owner"/></array>
  </structdef>
  <structdef type="AmbientScannerConfiguration">
    <float name="m_GridSize" init="10"/>
    <array name="m_EventSearches" type="atArray"><struct type="EventSearch"/></array>
  </structdef>
</ParserSchema>
